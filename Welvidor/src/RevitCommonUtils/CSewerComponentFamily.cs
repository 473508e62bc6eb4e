/*
 * Sewer component family type whose initFamilyParams override is empty and does not call the base,
 * so it adds no family parameters.
 */
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.ApplicationServices;
using Welvidor.RevitAPI.Unit.ForgeSupport;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public class CSewerComponentFamily : CPipeComponentFamily
    {
        protected override unsafe void initFamilyParams(CQbase* qb, Autodesk.Revit.ApplicationServices.Application app)
        {
        }
    }
}
