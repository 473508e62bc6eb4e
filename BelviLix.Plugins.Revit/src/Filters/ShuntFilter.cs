/*
 * Mechanical equipment filter through BaseFilter, also given the fixed value 330.
 */
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Filters;

public class ShuntFilter : BaseFilter
{
    public ShuntFilter() : base((int)BuiltInCategory.OST_MechanicalEquipment, 330, false)
    {
    }
}
