namespace Welvidor.RevitCommonUtils.Trace
{
    /// <summary>
    /// The level of a trace line, handed to the native trace writer as a number. Values chosen here.
    /// </summary>
    public enum MTraceLevel
    {
        Error = 1,
        Warning = 2,
        Note = 3
    }
}
