using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelviLix.Plugins.Revit.Filters;

public class BendDuctFilter : DuctFilter, ISelectionFilter
{
    /// <summary>
    /// Hides DuctFilter.AllowElement rather than overriding it; the class re-implements ISelectionFilter
    /// so this version also runs when called through the selection filter interface.
    /// </summary>
    public new bool AllowElement(Element element)
    {
        switch ((BuiltInCategory) element.CategoryIdValue())
        {
            case BuiltInCategory.OST_DuctFitting:
                FamilyInstance fitting = (FamilyInstance) element;
                int typeId = 0;
                // A missing part-type parameter leaves typeId at 0, which rejects the fitting.
                Parameter parameter = fitting.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                if (parameter is not null)
                {
                    typeId = parameter.AsInteger();
                }
                
                return typeId == 5; //Elbow fitting
        }
        // Plain duct curves and every other category are rejected here.
        return false;
    }
}
