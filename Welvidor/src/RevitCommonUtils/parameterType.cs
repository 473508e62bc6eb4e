namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Kind of the element parameter a definition is associated with (CAssociatedParam.type), written by
    /// name in the parameter definitions XML.
    /// </summary>
    public enum parameterType
    {
        Type = 0,
        Instance = 1
    }
}
