/*
 * Accepts mechanical equipment whose symbol's magiPartTypeId equals the fixed part class.
 */
namespace BelviLix.Plugins.Revit.Filters
{
    public class ProvisionFilter : BaseFilter
    {
        public ProvisionFilter() : 
            base((int)Autodesk.Revit.DB.BuiltInCategory.OST_MechanicalEquipment, 852)
        {}
    }
}
