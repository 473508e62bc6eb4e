using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CRfaSolid
    {
        /// <summary>
        /// Sets subCategory to the family subcategory the solid goes to: by BY_QMD_EXISTENCE_PARAM the
        /// zone subcategory named after the solid's existence variable (name; loaded from
        /// ZoneSubCategories.rfa, CQmd2013ToRfa.usedZoneSubCategories), by BY_PRODUCT the product's own
        /// subcategory. Leaves it null when there is none.
        /// </summary>
        protected void getSubcategory(CSubCategoryDefintionMethod method, string name)
        {
            throw new NotImplementedException("phase B: the solid's subcategory by existence parameter or product");
        }

        /// <summary>
        /// For a solid of a sub-model: sets subCategory to the LOD subcategory
        /// (CMcProductLODDefinitions.SubCategoryNameForLOD) of the solid's LOD, unless getSubcategory has
        /// already chosen one.
        /// </summary>
        protected void getLODSubcategory()
        {
            throw new NotImplementedException("phase B: the solid's LOD subcategory");
        }
    }
}
