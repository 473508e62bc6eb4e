namespace Welvidor.RevitCommonUtils
{
    public enum QmodelGeometryBuildFalg
    {
        /// <summary>
        /// Values are powers of two and are meant to be combined with bitwise OR, for example 1 | 8
        /// = 9. There is no [Flags] attribute, so ToString on a combination prints the number.
        /// </summary>
        bfPurgeUnreferencedVariables = 1,
        DropAllCatUserItems = 2,
        DropAllNotExistingItems = 4,
        BuildVariableEquations = 8,
        bfBuildSubModels = 16,
        bfLODDetailMode = 32,
        bfPurgeUnreferencedInstanceParameters = 64

    }
}
