namespace Welvidor.RevitCommonUtils
{
    public enum CurveLoopType
    {
    }
}
