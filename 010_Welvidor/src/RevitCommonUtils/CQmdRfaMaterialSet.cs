using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The Revit materials of one (sub-)model's materials (CQmd2013ToRfa.mainAndSubModelsMaterialSet keeps
    /// them by sub-model id).
    /// </summary>
    public class CQmdRfaMaterialSet
    {
        /// <summary>
        /// Phase B: makes (or finds, CQmdRfaMaterial.findMaterial) a Revit material for each material of the
        /// model (CQmrMaterial: colour, transparency, shininess, with its appearance asset set by
        /// CQmdRfaMaterial.setVisualAssetProperty) and a material parameter "MC Material&lt;id&gt; &lt;model&gt;"
        /// set to it, inside transaction (open); the solids use them by material id. False on failure.
        /// </summary>
        public unsafe bool addMaterials(Document familyDocument, CQmodelRfa* qmdRfaMdl, Transaction transaction)
        {
            throw new NotImplementedException("phase B: Revit materials of the model's materials");
        }

        /// <summary>
        /// Phase B: the material parameters of the product family's type for the type catalog: the product
        /// database qb's material overrides of the product (hasQpdMaterialOverriding) as materials of
        /// familyDocument and CFamilyParamDef entries in paramSet.
        /// </summary>
        public static unsafe bool addQPDMaterialsForTypeCatalog(Document familyDocument, CProductFamily productFamily, CQbase* qb, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
            throw new NotImplementedException("phase B: the product database's material overrides for the type catalog");
        }
    }
}
