/*
 * Sewer point family type with read-only pipe size and device flow. skipConnector returns false
 * for every type id, so each connector is kept.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CSewerPointFamily : CProductFamily
    {
        protected double m_pipeSize;
        protected int m_qmdConnectorIdStart;
        protected int m_qmdConnectorIdEnd;
        protected double m_deviceFlow;

        public double pipeSize
        {
            get { return this.m_pipeSize; }
        }

        public double deviceFlow
        {
            get { return this.m_deviceFlow; }
        }

        public override bool skipConnector(int qmdConnectorTypeId)
        {
            bool skip = false;
            return skip;
        }
    }
}
