namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeConnectionInfo
    {
        /// <summary>
        /// Drops the connection tables.
        /// </summary>
        private void disposeManaged()
        {
            m_portFncIdByQmdCncId = null;
            m_subTypeIdByQmdCncId = null;
            m_revSystem = null;
            m_revFlowConfig = null;
            m_revFlowDir = null;
            m_revLossMethod = null;
            disposeUnmanaged();
        }

        /// <summary>
        /// The connection info holds nothing native.
        /// </summary>
        private void disposeUnmanaged()
        {
        }
    }
}
