namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The system kind of a QMD connection point, from its id range (CGmModelBuilder.connectionPointIdToType).
    /// Values chosen here, in the order of the id ranges; unknown is 0.
    /// </summary>
    public enum connectionPointType
    {
        unknown = 0,
        ductUndefined,
        ductSupply,
        ductOutdoor,
        ductExtract,
        ductExhaust,
        pipeUndefined,
        pipeSupply,
        pipeSupplyHeating,
        pipeSupplyCooling,
        pipeReturn,
        pipeReturnHeating,
        pipeReturnCooling,
        pipeHeating,
        pipeCooling,
        waterCold,
        waterHot,
        waterCirculation,
        sprinkler,
        gas,
        sewer,
        cable
    }
}
