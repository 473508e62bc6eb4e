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

        /// <summary>
        /// Phase B: the name of the family subcategory that holds the geometry of the level of detail (the
        /// subcategories CQmd2013ToRfa makes for LOD300 and LOD350).
        /// </summary>
        public static string SubCategoryNameForLOD(LODLevel level)
        {
            throw new System.NotImplementedException("phase B: the subcategory name of a level of detail");
        }
    }
}
