/*
 * Declares a Revit external command run with manual transactions and manual regeneration; the
 * constructor does nothing.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace Welvidor.RevitCommonUtils.Developer
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class GenerateHanger : IExternalCommand
    {
        public GenerateHanger()
        {
        }
    }
}
