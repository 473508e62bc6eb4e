using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Holds no state yet; the constructor only lets it be created.
    /// </summary>
    public class CMcProductLODDefinitions
    {
        public CMcProductLODDefinitions()
        {
        }
    }
}
