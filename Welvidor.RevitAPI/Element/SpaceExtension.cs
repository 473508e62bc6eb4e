using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Welvidor.RevitAPI.Element
{
    public static class SpaceExtension
    {
        /// <summary>The MEP space the instance stands in (given back in space); false when it stands in none.</summary>
        public static bool TryGetSpace(this FamilyInstance instance, ref Space space)
        {
            try
            {
                space = instance.Space;
                return space != null;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                return false;
            }
        }
    }
}
