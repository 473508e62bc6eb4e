namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeShuntFamily
    {
        /// <summary>
        /// A shunt's pipe connections: the first of each supply and return type range (321, 331, 341, 351, 361,
        /// 371) is on the primary circuit, the others of the range (322–329, …) on the secondary one.
        /// </summary>
        protected override CConnectorInfo connectorInfo(CRevFamilyConnector rfaConnector, int connectorIndex)
        {
            CConnectorInfo info = base.connectorInfo(rfaConnector, connectorIndex);
            int id = rfaConnector.qmdTypeID;
            if (id >= 321 && id <= 379 && id % 10 != 0)
            {
                info.isPrimaryCircuit = id % 10 == 1;
                info.isSecondaryCircuit = id % 10 != 1;
            }
            return info;
        }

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
