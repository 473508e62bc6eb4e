/*
 * Lets a pick operation accept duct segments and any duct fitting whose family part type parameter
 * is 5; the reference-level hook rejects everything, so only whole elements can be picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelviLix.Plugins.Revit.Filters;

public class DuctFilter : ISelectionFilter
{
    public bool AllowElement(Element element)
    {
        if (element.Category == null)
        {
            return false;
        }
        switch ((BuiltInCategory) element.CategoryIdValue())
        {
            case BuiltInCategory.OST_DuctCurves:
                return true;
            case BuiltInCategory.OST_DuctFitting:
                FamilyInstance fitting = (FamilyInstance) element;
                // Stays 0 when the family has no part type parameter, so such fittings are
                // rejected.
                int typeId = 0;
                Parameter parameter = fitting.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                if (parameter is not null)
                {
                    typeId = parameter.AsInteger();
                }
                
                return typeId == 5; //Elbow fitting
        }

        return false;
    }
    
    public bool AllowReference(Reference r, XYZ p)
    {
        return false;
    }
}
