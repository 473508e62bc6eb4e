/*
 * Selection filter that hands BaseFilter the plumbing fixtures category.
 */
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Filters;

public class PlumpingFixtureFilter : BaseFilter
{
    public PlumpingFixtureFilter() : base((int)BuiltInCategory.OST_PlumbingFixtures, false)
    {
    }
}
