using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CRevFamilyConnector
    {
        /// <summary>
        /// Phase B: makes the connector element on the face of the connector holder (m_holderInstance, or
        /// the plane at m_origin normal to m_direction): a duct, pipe or electrical connector by
        /// m_mepDiscipline with its system type (m_dSystemType / m_pSystemType / m_eSystemType), shape and
        /// size, its element parameters (m_connectorParams, associated to the family parameters) and its
        /// QMD type id; sets m_connectorElement and turns it (rectConnectorRotation). False on failure
        /// (traced).
        /// </summary>
        private bool createStaticConnector()
        {
            throw new NotImplementedException("phase B: a connector fixed on its face");
        }

        /// <summary>
        /// Phase B: as createStaticConnector, but on a nested holder family instance (m_holderFamilyName /
        /// m_holderSymbolName) whose position parameters (m_connectorHolderParams) move it with the family's
        /// parameters.
        /// </summary>
        private bool createMovingConnector()
        {
            throw new NotImplementedException("phase B: a connector on a moving holder");
        }

        /// <summary>
        /// Phase B: turns the connector element about its axis (its Z) by m_rotation, so the rectangle's
        /// width lies along the QMD normal m_qmdNormal.
        /// </summary>
        private void rotate()
        {
            throw new NotImplementedException("phase B: turn the connector about its axis");
        }
    }
}
