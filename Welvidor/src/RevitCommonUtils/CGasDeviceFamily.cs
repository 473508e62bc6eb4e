/*
 * Gas device family type with a read-only pipe size. Its skipConnector override returns false for
 * every connector type id, so no connector is skipped at this level.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CGasDeviceFamily : CProductFamily
    {
        protected double m_pipeSize;

        public double pipeSize
        {
            get { return this.m_pipeSize; }
        }

        public override bool skipConnector(int qmdConnectorTypeId)
        {
            bool skip = false;
            return skip;
        }
    }
}
