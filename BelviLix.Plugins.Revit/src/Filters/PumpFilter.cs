/*
 * Mechanical equipment filter through BaseFilter, also given the caller's manufacturer string.
 */
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Filters;

public class PumpFilter : BaseFilter
{
    public PumpFilter(string manufacturer) : base((int)BuiltInCategory.OST_MechanicalEquipment, manufacturer, false)
    {
    }
}
