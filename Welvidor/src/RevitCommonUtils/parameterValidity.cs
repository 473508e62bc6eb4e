namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Documents a parameter definition is valid in (CParamDef.paramValidity), written by number in the
    /// parameter definitions XML.
    /// </summary>
    public enum parameterValidity
    {
        Family = 0,
        Project = 1
    }
}
