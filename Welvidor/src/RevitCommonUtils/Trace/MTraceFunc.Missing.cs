namespace Welvidor.RevitCommonUtils.Trace
{
    public partial class MTraceFunc
    {
        /// <summary>
        /// Traces the entry into the function.
        /// </summary>
        private void Init()
        {
            MTrace.WriteLine(MTrace.Note, "Enter " + m_funcName);
        }

        /// <summary>
        /// Traces the exit from the function.
        /// </summary>
        private void Cleanup()
        {
            MTrace.WriteLine(MTrace.Note, "Leave " + m_funcName);
        }
    }
}
