namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeShuntFamily
    {
        /// <summary>
        /// Releases the pipe connection info.
        /// </summary>
        private void disposeManaged()
        {
            if (m_pipeConnectionInfo != null)
            {
                m_pipeConnectionInfo.Dispose();
                m_pipeConnectionInfo = null;
            }
            disposeUnmanaged();
        }

        /// <summary>
        /// A shunt family holds nothing native of its own.
        /// </summary>
        private void disposeUnmanaged()
        {
        }
    }
}
