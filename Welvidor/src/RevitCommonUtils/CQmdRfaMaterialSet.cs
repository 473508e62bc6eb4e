using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The Revit materials of one (sub-)model's materials (CQmd2013ToRfa.mainAndSubModelsMaterialSet keeps
    /// them by sub-model id).
    /// </summary>
    public class CQmdRfaMaterialSet
    {
        private List<CQmdRfaMaterial> m_materials = new List<CQmdRfaMaterial>();

        /// <summary>
        /// The materials made, in the order of the model's materials.
        /// </summary>
        public List<CQmdRfaMaterial> materials { get { return m_materials; } }

        /// <summary>
        /// The material of the model's material id; null when the set has none.
        /// </summary>
        public CQmdRfaMaterial material(int qmdMaterialId)
        {
            return m_materials.FirstOrDefault(m => m.qmdMaterialID == qmdMaterialId);
        }

        /// <summary>
        /// Makes (or finds, CQmdRfaMaterial.findMaterial) a Revit material for each material of the model
        /// (CQmrMaterial: colour, transparency, shininess, with its appearance asset set by
        /// CQmdRfaMaterial.setVisualAssetProperty) and a material parameter "MC Material&lt;id&gt; &lt;model id&gt;" set
        /// to it, inside transaction (open); the solids use them by material id. False on failure (traced).
        /// </summary>
        public unsafe bool addMaterials(Document familyDocument, CQmodelRfa* qmdRfaMdl, Transaction transaction)
        {
            bool isInSubModel = qmdRfaMdl->type == CQmodelRfa.Type.SUBMODEL && qmdRfaMdl->partId > 0;
            try
            {
                for (int index = 0; index < qmdRfaMdl->materialsCount; index++)
                {
                    CQmdRfaMaterial material = new CQmdRfaMaterial(qmdRfaMdl->materials + index, Convert.ToString(qmdRfaMdl->id), isInSubModel);
                    material.createInDocument(familyDocument);
                    m_materials.Add(material);
                }
                return true;
            }
            catch (Exception ex)
            {
                StaticUtils.traceError(familyDocument.Application, "CQmdRfaMaterialSet::addMaterials, exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The material parameters of the product family's type for the type catalog. The product database
        /// (qb) of the stand-in holds no material records, so a product with hasQpdMaterialOverriding gets its
        /// model materials' mapping parameters that familyDocument has (CQmd2013ToRfa.mainAndSubModelsMaterialSet),
        /// marked as overriding, as CFamilyParamDef entries in paramSet with the material's name as value.
        /// </summary>
        public static unsafe bool addQPDMaterialsForTypeCatalog(Document familyDocument, CProductFamily productFamily, CQbase* qb, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
            if (!productFamily.hasQpdMaterialOverriding)
            {
                return true;
            }
            ForgeTypeId spec = FParameterType.GetId("Material");
            foreach (CQmdRfaMaterial material in CQmd2013ToRfa.mainAndSubModelsMaterialSet.Values.SelectMany(s => s.materials))
            {
                Element rfaMaterial = familyDocument.GetElement(material.rfaMaterialId);
                if (rfaMaterial == null || material.rfaMappingParameterName == null)
                {
                    continue;
                }
                material.isQPDOverridingMaterial = true;
                CFamilyParamDef definition = new CFamilyParamDef(material.rfaMappingParameterName, spec, FBuiltInParameterGroup.GetId("PG_MATERIALS"));
                definition.storageType = StorageType.ElementId;
                CTypeCatalogCreator.collectProductParameters((CQpd.partClassId)productFamily.partClassId, new CTypeCatalogProductData(definition, null, spec, rfaMaterial.Name), ref paramSet, familyDocument);
            }
            return true;
        }
    }
}
