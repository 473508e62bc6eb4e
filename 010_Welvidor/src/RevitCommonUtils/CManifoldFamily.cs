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
    public class CManifoldFamily : CPipeComponentFamily
    {
        private short m_subTypeCode;
        private short m_supplyMainConnections;
        private short m_returnMainConnections;

        /// <summary>
        /// Manifolds add no family or built-in parameters here, so the subtype and main-connection
        /// counts are not written out by these overrides.
        /// </summary>
        protected override unsafe void initFamilyParams(CQbase* qb, Autodesk.Revit.ApplicationServices.Application app)
        {
        }

        protected override void initBuiltInFamilyParams()
        {
        }
    }
}
