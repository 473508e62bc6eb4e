using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Welvidor.RevitAPI.Unit.ADT;
using Welvidor.RevitAPI.Unit.APS;
using Welvidor.RevitAPI.Unit.MagiSymbols;
using Welvidor.RevitAPI.Unit.QPDSupport;
using Welvidor.RevitAPI.Unit.QModelSupport;
using Welvidor.RevitAPI.Unit.GModelSupport;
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

        /// <summary>
        /// Gas devices keep every connector.
        /// </summary>
        public override bool skipConnector(int qmdConnectorTypeId)
        {
            bool skip = false;
            return skip;
        }
    }
}
