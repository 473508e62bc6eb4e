/*
 * Manifold family type under CPipeComponentFamily. Both parameter initialization overrides have
 * empty bodies and do not call the base, so they add no family parameters.
 */
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CManifoldFamily : CPipeComponentFamily
    {
        private short m_subTypeCode;
        private short m_supplyMainConnections;
        private short m_returnMainConnections;

        protected override unsafe void initFamilyParams(CQbase* qb, Autodesk.Revit.ApplicationServices.Application app)
        {
        }

        protected override void initBuiltInFamilyParams()
        {
        }
    }
}
