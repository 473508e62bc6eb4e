/*
 * Selection filter accepting only elements in the mechanical equipment category.
 */
namespace BelviLix.Plugins.Revit.Filters
{
    public class AhuFilter : BaseFilter
    {
        public AhuFilter()
            : base((int)Autodesk.Revit.DB.BuiltInCategory.OST_MechanicalEquipment)
        {
        }
    }
}
