using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CTypeCatalogCreator
    {
        /// <summary>
        /// The type catalog parameters of one product family (a type), by name: its family parameters that
        /// the family document with the first type has (collectProductParameters, with their type values),
        /// its product data values (collectProductDataParameters, in a transaction of that document), its
        /// Q-model's parameters accepted for all sizes (collectProductGeometryParameters with acceptedParams),
        /// its QPD materials when it overrides them (collectProductQpdMaterials) and its 2D symbol's
        /// parameters (collect2DSymbolParameters); keeps their values for its part class in
        /// m_parameterValueSet.
        /// </summary>
        private unsafe SortedDictionary<string, CFamilyParamDef> collectOneType(CProductFamily productFamily, CWszArray* acceptedParams)
        {
            SortedDictionary<string, CFamilyParamDef> paramSet = new SortedDictionary<string, CFamilyParamDef>();
            Document familyDocument = familyDocumentWithFirstType;
            FamilyManager manager = familyDocument.FamilyManager;
            if (productFamily.familyParams != null)
            {
                foreach (CFamilyParamDef paramDef in productFamily.familyParams)
                {
                    FamilyParameter familyParam = manager.get_Parameter(paramDef.name);
                    string value = familyParam == null ? "" : CFamilyBuilder.typeValue(manager, familyParam);
                    ForgeTypeId unit = familyParam != null && familyParam.StorageType == StorageType.Double ? familyParam.GetUnitTypeId() : null;
                    collectProductParameters((CQpd.partClassId)productFamily.partClassId, new CTypeCatalogProductData(paramDef, unit, paramDef.parameterType, value), ref paramSet, familyDocument);
                }
            }
            using (Transaction transaction = new Transaction(familyDocument, "Type catalog values"))
            {
                transaction.Start();
                collectProductDataParameters(m_qb, productFamily, ref paramSet);
                transaction.Commit();
            }
            CQmodel* qm = string.IsNullOrEmpty(productFamily.qpdProductQmodelStr) ? null : NativeMethods.createQmodel(productFamily.qpdProductQmodelStr, (int)productFamily.qGeometryLevelForConversion, productFamily.qmodelParamValues);
            if (qm != null)
            {
                try
                {
                    collectProductGeometryParameters(qm, productFamily, ref paramSet, acceptedParams);
                }
                finally
                {
                    NativeMethods.destroyQmodel(qm);
                }
            }
            if (productFamily.hasQpdMaterialOverriding)
            {
                m_hasMaterialOverrideByQpd = true;
                collectProductQpdMaterials(familyDocument, productFamily, ref paramSet);
            }
            collect2DSymbolParameters(familyDocument, productFamily, ref paramSet);
            if (m_parameterValueSet == null)
            {
                m_parameterValueSet = new SortedDictionary<string, string>();
            }
            foreach (CFamilyParamDef paramDef in paramSet.Values)
            {
                CPartClassBinding binding = paramDef.partClassBinding(productFamily.partClassId);
                m_parameterValueSet[paramDef.name] = binding == null ? "" : binding.defaultValueStr;
            }
            return paramSet;
        }
    }
}
