#region namespaces

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace BelviLix.Plugins.Revit.Ribbon;

/// <summary>
/// Activates only the BelviLix Connect tab; any ribbon failure is reported as Failed instead of
/// being thrown into Revit.
/// </summary>
[Transaction( TransactionMode.Manual )]
[Regeneration( RegenerationOption.Manual )]
public class ShowConnectTab : IExternalCommand
{
    public Result Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
    {
        try
        {
            RibbonApplication.DeactivateAllTabs();
            RibbonApplication.ShowBelviLixConnectTab();
            return Result.Succeeded;
        }
        catch
        {
            return Result.Failed;
        }
    }
}
