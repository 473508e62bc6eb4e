namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Whether a sketch's curve loops are closed profiles or an open path (CQmdToRfaProfile sets them).
    /// Values chosen here.
    /// </summary>
    public enum CurveLoopType
    {
        closedLoop = 0,
        openLoop = 1
    }
}
