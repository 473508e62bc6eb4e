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
        bfPurgeUnreferencedInstanceParameters = 64,
        // The LOD and CAT flags CProductFamily.initGeomBuildFlags combines; values chosen here, the next free
        // bits. UseCatVariableEquations is the flag BuildVariableEquations names.
        DropNonExistingLODQmodel = 128,
        DropLODMaintenanceAccesDetailed = 256,
        DropLODMaintenanceAccesNonDetailed = 512,
        DropFutureLODQmodel = 1024,
        UseCatVariableEquations = BuildVariableEquations,
        DropCatVariableEquations = 2048

    }
}
