/*
 * The ways a base filter selects Revit elements: by built-in category alone, with a manufacturer,
 * with a part class id, or by a category list.
 */
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit.Filters
{
    public enum BaseFilterCriteria
    {
        BuiltInCategory = 1,
        BuiltInCategoryAndManufacturer = 2,
        BuiltInCategoryAndPartClassId = 3,
        BuiltInCategoryList = 4
    }
}
