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
        /// The name of the family subcategory that holds the geometry of the level of detail (the subcategories
        /// CQmd2013ToRfa makes for LOD300 and LOD350): the level's name, e.g. "LOD300".
        /// </summary>
        public static string SubCategoryNameForLOD(LODLevel level)
        {
            return level.ToString();
        }
    }
}
