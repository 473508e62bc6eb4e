using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CQmd2013ToRfa
    {
        /// <summary>
        /// The entry of the parametric conversion. Converts the Revit-shaped model of the Q-model qm (evaluated
        /// for the product family's current type; its CQmodelRfa) into the family document familyDoc (made by
        /// the caller from the product's template, no transaction open): keeps projectDoc, qb, productFamily and
        /// the template folder and nested / radial-array template names; makes a nested family for each
        /// sub-model the main model places (from nestedTemplateName under templateFolder, by createOneRfa with
        /// isSubModel, saved beside the temporary files), then the main model by createOneRfa, and loads and
        /// places the nested families by their sub-model references, with their direct copy arrays
        /// (CLinearArray) and their parameters mapped to the host's of the same names (the m_submodel* tables).
        /// isFirstType / isLastType tell whether the type is the first or last of the family. False on failure
        /// (traced).
        /// </summary>
        public unsafe bool createRfa(Document projectDoc, CQbase* qb, CQmodel* qm, CProductFamily productFamily, string templateFolder, string nestedTemplateName, string radialArrayTemplateName, ref Document familyDoc, bool isFirstType, bool isLastType)
        {
            m_projectDoc = projectDoc;
            m_qb = qb;
            m_qm = qm;
            m_productFamily = productFamily;
            m_templateFolder = templateFolder;
            m_nestedTemplateName = nestedTemplateName;
            m_radialArrayTemplateName = radialArrayTemplateName;
            m_revit = familyDoc.Application;
            m_submodelIdToNestedFamilyName = new Dictionary<int, string>();
            m_submodelReferenceIdToNestedFamilyInstanceId = new Dictionary<int, ElementId>();
            m_submodelIds = new List<int>();
            try
            {
                if (qm == null || qm->rfaCount < 1)
                {
                    StaticUtils.traceError(m_revit, "CQmd2013ToRfa::createRfa: the Q-model has no Revit-shaped model");
                    return false;
                }
                m_qmr = qm->rfa;
                m_qmdRfaMainMdl = qm->rfa;
                for (CQmrSubmodelRef* reference = MagiQCore.QmrNative.getFirstSubmodelRef(m_qmr); reference != null; reference = MagiQCore.QmrNative.getNextSubmodelRef(reference))
                {
                    if (!m_submodelIdToNestedFamilyName.ContainsKey(reference->subModelId) && !createNestedFamily(reference->subModelId))
                    {
                        return false;
                    }
                }
                m_uniqueSubmodelId = CQmdToRfaUtils.buildUniqueName(new List<int> { CQmdToRfaUtils.QmdRfaMdl_GetQmodelRfaId(m_qmr) });
                if (!createOneRfa(m_qmr, ref familyDoc, false, productFamily, isFirstType, isLastType))
                {
                    return false;
                }
                return placeNestedFamilies();
            }
            catch (Exception ex)
            {
                StaticUtils.traceError(m_revit, "CQmd2013ToRfa::createRfa, exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes the nested family of the main model's sub-model subModelId by createOneRfa and saves it as
        /// "&lt;unique sub-model id&gt;.rfa" in a folder of its own under the temporary folder. False when the
        /// model has no such sub-model or the family cannot be made.
        /// </summary>
        private unsafe bool createNestedFamily(int subModelId)
        {
            CQmodelRfa* subModel = null;
            for (int index = 0; index < CQmdToRfaUtils.QmdRfaMdl_SubModels(m_qmr); index++)
            {
                if (m_qmr->subModels[index].id == subModelId)
                {
                    subModel = m_qmr->subModels + index;
                }
            }
            if (subModel == null)
            {
                StaticUtils.traceError(m_revit, "CQmd2013ToRfa::createRfa: no sub-model " + subModelId);
                return false;
            }
            m_uniqueSubmodelId = CQmdToRfaUtils.buildUniqueName(new List<int> { CQmdToRfaUtils.QmdRfaMdl_GetQmodelRfaId(m_qmr), subModelId });
            Document nestedDoc = m_revit.NewFamilyDocument(System.IO.Path.Combine(m_templateFolder, m_nestedTemplateName));
            if (!createOneRfa(subModel, ref nestedDoc, true, m_productFamily, true, true))
            {
                nestedDoc.Close(false);
                return false;
            }
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "QmdNested_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            string path = System.IO.Path.Combine(folder, m_uniqueSubmodelId + ".rfa");
            nestedDoc.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
            nestedDoc.Close(false);
            m_submodelIdToNestedFamilyName[subModelId] = path;
            m_submodelIds.Add(subModelId);
            return true;
        }

        /// <summary>
        /// Loads the nested families into the family and places one instance for each sub-model reference, at
        /// its insertion point turned so its x axis runs along the reference's direction, with the nested
        /// parameters that the host also has driven by the host's; a direct copy array of the reference becomes
        /// a linear array. True when there is nothing to place.
        /// </summary>
        private unsafe bool placeNestedFamilies()
        {
            if (m_submodelIdToNestedFamilyName.Count == 0)
            {
                return true;
            }
            using (Transaction transaction = new Transaction(m_familyDoc, "Nested families"))
            {
                transaction.Start();
                Dictionary<int, FamilySymbol> symbols = new Dictionary<int, FamilySymbol>();
                foreach (KeyValuePair<int, string> nested in m_submodelIdToNestedFamilyName)
                {
                    Family family;
                    m_familyDoc.LoadFamily(nested.Value, out family);
                    FamilySymbol symbol = (FamilySymbol)m_familyDoc.GetElement(family.GetFamilySymbolIds().First());
                    symbol.Activate();
                    symbols[nested.Key] = symbol;
                }
                for (CQmrSubmodelRef* reference = MagiQCore.QmrNative.getFirstSubmodelRef(m_qmr); reference != null; reference = MagiQCore.QmrNative.getNextSubmodelRef(reference))
                {
                    XYZ origin = CQmdToRfaUtils.ftXYZ(reference->x, reference->y, reference->z);
                    FamilyInstance instance = m_familyDoc.FamilyCreate.NewFamilyInstance(origin, symbols[reference->subModelId], Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    double angle = XYZ.BasisX.AngleOnPlaneTo(new XYZ(reference->dx, reference->dy, 0), XYZ.BasisZ);
                    if ((reference->dx != 0 || reference->dy != 0) && angle > 1e-9)
                    {
                        ElementTransformUtils.RotateElement(m_familyDoc, instance.Id, Line.CreateBound(origin, origin.Add(XYZ.BasisZ)), angle);
                    }
                    foreach (Parameter parameter in instance.Parameters)
                    {
                        FamilyParameter hostParameter = m_familyDoc.FamilyManager.get_Parameter(parameter.Definition.Name);
                        if (hostParameter != null && hostParameter.StorageType == parameter.StorageType)
                        {
                            m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(parameter, hostParameter);
                        }
                    }
                    m_submodelReferenceIdToNestedFamilyInstanceId[reference->id] = instance.Id;
                    addCopyArrays(reference->id, instance);
                }
                transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Makes the linear arrays (CLinearArray) of the direct copy arrays of the sub-model reference, their
        /// count labelled with the count variable's parameter; sector arrays are traced and left out.
        /// </summary>
        private unsafe void addCopyArrays(int referenceId, FamilyInstance instance)
        {
            for (CQmrCopyArray* array = MagiQCore.QmrNative.getFirstCopyArray(m_qmr); array != null; array = MagiQCore.QmrNative.getNextCopyArray(array))
            {
                if (MagiQCore.QmrNative.getCopyArrayItemId(array) != referenceId)
                {
                    continue;
                }
                if (MagiQCore.QmrNative.getCopyArrayType(array) != CQmrCopyArray.arrayTypeId.copyArray_Direct)
                {
                    StaticUtils.traceError(m_revit, "CQmd2013ToRfa: the sector array " + array->id + " is not made");
                    continue;
                }
                CLinearArray linearArray = new CLinearArray(m_familyDoc, instance, CQmdToRfaUtils.ftXYZ(array->stepX, array->stepY, array->stepZ), ArrayAnchorMember.Second, array->count, m_rfaViews);
                string countVariable = new string(array->countVariable);
                linearArray.numberOfMembersParameter = countVariable.Length > 0 ? m_familyDoc.FamilyManager.get_Parameter(countVariable) : null;
                linearArray.create();
            }
        }

        /// <summary>
        /// Names the main family's current type after the product family (symbolName): the template's unnamed
        /// type is renamed, a type of that name is made current, else a new type is made. Keeps its name in
        /// m_familyTypeName.
        /// </summary>
        private void setMainFamilyType()
        {
            m_familyTypeName = m_productFamily.symbolName;
            setCurrentType(m_familyTypeName);
        }

        /// <summary>
        /// Gives a nested (sub-model) family its single type, named by its unique sub-model id. False when the
        /// type cannot be made (traced).
        /// </summary>
        private bool setNestedFamilyType()
        {
            try
            {
                m_familyTypeName = m_uniqueSubmodelId;
                setCurrentType(m_familyTypeName);
                return true;
            }
            catch (Exception ex)
            {
                StaticUtils.traceError(m_familyDoc.Application, "CQmd2013ToRfa::setNestedFamilyType, exception: " + ex.Message);
                return false;
            }
        }

        private void setCurrentType(string name)
        {
            FamilyManager familyManager = m_familyDoc.FamilyManager;
            FamilyType named = familyManager.TypesList.FirstOrDefault(t => t.Name == name);
            if (named != null)
            {
                familyManager.CurrentType = named;
            }
            else if (familyManager.CurrentType != null && string.IsNullOrWhiteSpace(familyManager.CurrentType.Name))
            {
                familyManager.RenameCurrentType(name);
            }
            else
            {
                familyManager.NewType(name);
            }
        }

        /// <summary>
        /// Whether the variable is one of the parameters all sizes accept (CFamilyCreator.acceptedQmdParamsOfAllSizes;
        /// all are when there is no list).
        /// </summary>
        private static unsafe bool isAcceptedParam(string name, CWszArray* acceptedParams)
        {
            if (acceptedParams == null)
            {
                return true;
            }
            for (int index = 0; index < acceptedParams->itemCount; index++)
            {
                if (new string(acceptedParams->item[index].text) == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a family parameter for each variable of the model (CQmrVariable: name, kind, value, instance or
        /// type), with the unit and spec of revitUnitForQmdUnit (duct and pipe connector size parameters by the
        /// two lists; Yes/No for booleans, in the group changedYesNoParameterGroup gives, the others in
        /// geometry), and sets the current type's values (lengths from mm to feet, angles and numbers as they
        /// are); keeps the length parameters in m_dblTypeParams / m_dblTypeParams_Values. Variables not
        /// accepted for all sizes (CFamilyCreator.acceptedQmdParamsOfAllSizes) are purged unless
        /// variablePurgingDisabled is set.
        /// </summary>
        private unsafe void addParameterValuesFromQmdRfa(CQmodelRfa* qmdRfaMdl, List<string> pipeConnectorParams, List<string> ductConnectorParams)
        {
            FamilyManager familyManager = m_familyDoc.FamilyManager;
            m_dblTypeParams = new List<FamilyParameter>();
            m_dblTypeParams_Values = new List<double>();
            for (int index = 0; index < qmdRfaMdl->variablesCount; index++)
            {
                CQmrVariable* variable = qmdRfaMdl->variables + index;
                string name = new string(variable->name);
                if (variablePurgingDisabled == -1 && !isAcceptedParam(name, CFamilyCreator.acceptedQmdParamsOfAllSizes))
                {
                    continue;
                }
                ForgeTypeId unit = null;
                ForgeTypeId spec = null;
                revitUnitForQmdUnit(variable, ductConnectorParams, pipeConnectorParams, ref unit, ref spec);
                if (spec == null)
                {
                    StaticUtils.traceError(m_familyDoc.Application, "CQmd2013ToRfa: variable " + name + " has no known kind");
                    continue;
                }
                bool isYesNo = variable->valueType == CQmrVariable.valueTypeId.BOOLEAN;
                bool isLength = variable->valueType == CQmrVariable.valueTypeId.DOUBLE;
                FamilyParameter parameter = familyManager.get_Parameter(name);
                if (parameter == null)
                {
                    parameter = ForgeCalls.FamilyManager_AddParameter(familyManager, name,
                        isYesNo ? changedYesNoParameterGroup(name) : FBuiltInParameterGroup.GetId("PG_GEOMETRY"),
                        isYesNo ? FParameterType.GetId("YesNo") : spec, variable->isInstance);
                }
                if (!string.IsNullOrEmpty(parameter.Formula))
                {
                    continue;
                }
                if (isYesNo)
                {
                    familyManager.Set(parameter, variable->value != 0 ? 1 : 0);
                }
                else if (isLength)
                {
                    familyManager.Set(parameter, CQmdToRfaUtils.ft(variable->value));
                    m_dblTypeParams.Add(parameter);
                    m_dblTypeParams_Values.Add(CQmdToRfaUtils.ft(variable->value));
                }
                else
                {
                    familyManager.Set(parameter, variable->value);
                }
            }
        }

        /// <summary>
        /// The subcategory of the family's category with the name, made (inside the open transaction) when it
        /// does not exist yet.
        /// </summary>
        private static Category subCategoryByName(Document familyDoc, string name, Transaction transaction)
        {
            Category category = familyDoc.OwnerFamily.FamilyCategory;
            return category.SubCategories[name] ?? familyDoc.Settings.Categories.NewSubcategory(category, name);
        }

        /// <summary>
        /// Adds the axes a nested (sub-model) family is placed by: model lines from the origin along x, y and z
        /// on the subcategory modelLineSubCategoryName, their visibility driven by the Yes/No parameter
        /// ModelLinesVisible (off). The model carries no rotating coordinate system of its own
        /// (m_rotating_CsId), so no further planes are made; a main model gets nothing.
        /// </summary>
        private unsafe void addRefPlanesForCS(CQmodelRfa* qmdRfaMdl)
        {
            if (qmdRfaMdl->type != CQmodelRfa.Type.SUBMODEL)
            {
                return;
            }
            FamilyManager familyManager = m_familyDoc.FamilyManager;
            FamilyParameter visible = familyManager.get_Parameter(m_ModelLinesVisibleParameterName);
            if (visible == null)
            {
                visible = ForgeCalls.FamilyManager_AddParameter(familyManager, m_ModelLinesVisibleParameterName, FBuiltInParameterGroup.GetId("PG_GRAPHICS"), FParameterType.GetId("YesNo"), false);
                familyManager.Set(visible, 0);
            }
            GraphicsStyle style = subCategoryByName(m_familyDoc, modelLineSubCategoryName, null).GetGraphicsStyle(GraphicsStyleType.Projection);
            SketchPlane xy = SketchPlane.Create(m_familyDoc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
            SketchPlane xz = SketchPlane.Create(m_familyDoc, Plane.CreateByNormalAndOrigin(XYZ.BasisY, XYZ.Zero));
            foreach (XYZ axis in new[] { XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ })
            {
                ModelCurve line = m_familyDoc.FamilyCreate.NewModelCurve(Line.CreateBound(XYZ.Zero, axis), axis.Z == 0 ? xy : xz);
                line.Subcategory = style;
                familyManager.AssociateElementParameterToFamilyParameter(line.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM), visible);
            }
        }

        /// <summary>
        /// Joins the forms made by the family creater: the solid and void forms of each subcategory (forms
        /// without one together) are combined, so the voids cut the solids they overlap (CombineElements needs
        /// two forms at least).
        /// </summary>
        private unsafe void joinAndCutSolids(CQmodelRfa* qmdRfaMdl)
        {
            foreach (IGrouping<long, CRfaSolid> group in m_qmdRfaCreater.solids.Where(s => s.solidElement != null).GroupBy(s => s.subCategory == null ? -1 : s.subCategory.Id.Value))
            {
                if (group.Count() < 2 || !group.Any(s => s.isVoid))
                {
                    continue;
                }
                CombinableElementArray members = new CombinableElementArray();
                foreach (CRfaSolid solid in group)
                {
                    members.Append((CombinableElement)solid.solidElement);
                }
                try
                {
                    m_familyDoc.CombineElements(members);
                }
                catch (Exception ex)
                {
                    StaticUtils.traceError(m_familyDoc.Application, "CQmd2013ToRfa::joinAndCutSolids, exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sets the formulas of the family parameters from the formulas of the model's variables
        /// (CQmrVariable.formula, in Revit's formula syntax), skipping those Revit refuses (traced); projectDoc
        /// is the project the family goes to.
        /// </summary>
        private unsafe void addParameterFormulasFromQmdRfa(Document projectDoc, Document familyDoc, CQmodelRfa* qmdRfaMdl)
        {
            for (int index = 0; index < qmdRfaMdl->variablesCount; index++)
            {
                CQmrVariable* variable = qmdRfaMdl->variables + index;
                string formula = new string(variable->formula);
                FamilyParameter parameter = familyDoc.FamilyManager.get_Parameter(new string(variable->name));
                if (formula.Length == 0 || parameter == null)
                {
                    continue;
                }
                try
                {
                    familyDoc.FamilyManager.SetFormula(parameter, formula);
                }
                catch (Exception ex)
                {
                    StaticUtils.traceError(familyDoc.Application, "CQmd2013ToRfa: formula of " + parameter.Definition.Name + " refused: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The name of the Yes/No family parameter that switches the level of detail on: the shared parameters
        /// EnableLOD200 and EnableLOD350 of CParamDefs for those levels, the level's own name for LOD300 and
        /// LOD400.
        /// </summary>
        internal static string LODParamName(LODLevel level, Autodesk.Revit.ApplicationServices.Application application)
        {
            switch (level)
            {
                case LODLevel.LOD200:
                    return CParamDefs.instance(application).definition(CSharedParamId.EnableLOD200).name;
                case LODLevel.LOD350:
                    return CParamDefs.instance(application).definition(CSharedParamId.EnableLOD350).name;
                default:
                    return level.ToString();
            }
        }

        /// <summary>
        /// The name of the LOD switch parameter that follows LODParamName by formula (for LOD350 the one driven
        /// by "and(EnableLOD350, not(BBVIS))"): the level's own name.
        /// </summary>
        internal static string LODParamNameAlias(LODLevel level)
        {
            return level.ToString();
        }

        /// <summary>
        /// Collects into paramSet (by name) the family parameters the Q-model qm gives a type of the product
        /// family for the type catalog: its variables accepted for all sizes (acceptedParams) or named in
        /// radiatorConnectorLocationTable that familyDocument has, as CFamilyParamDef with spec, unit
        /// (revitUnitForQmdUnit) and the type's value (mm, degrees, numbers) as the part class binding's
        /// default. isSubModel takes the sub-models' variables too. False when qm has no Revit-shaped model.
        /// </summary>
        public static unsafe bool getQmodelParameterSet(Document familyDocument, CQmodel* qm, bool isSubModel, CProductFamily productFamily, SortedDictionary<string, CFamilyParamDef> paramSet, List<string> radiatorConnectorLocationTable, CWszArray* acceptedParams)
        {
            if (qm == null || qm->rfaCount < 1)
            {
                return false;
            }
            List<string> pipeConnectorParams = new List<string>();
            List<string> ductConnectorParams = new List<string>();
            CQmdToRfaConnectorManager.getConnectorParameterNames(qm->rfa, ref pipeConnectorParams, ref ductConnectorParams);
            List<IntPtr> models = new List<IntPtr> { (IntPtr)qm->rfa };
            for (int index = 0; isSubModel && index < qm->rfa->subModelsCount; index++)
            {
                models.Add((IntPtr)(qm->rfa->subModels + index));
            }
            foreach (IntPtr model in models)
            {
                CQmodelRfa* rfa = (CQmodelRfa*)model;
                for (int index = 0; index < rfa->variablesCount; index++)
                {
                    CQmrVariable* variable = rfa->variables + index;
                    string name = new string(variable->name);
                    bool radiatorLocation = radiatorConnectorLocationTable != null && radiatorConnectorLocationTable.Contains(name);
                    if (!radiatorLocation && !isAcceptedParam(name, acceptedParams))
                    {
                        continue;
                    }
                    ForgeTypeId unit = null;
                    ForgeTypeId spec = null;
                    revitUnitForQmdUnit(variable, ductConnectorParams, pipeConnectorParams, ref unit, ref spec);
                    if (spec == null)
                    {
                        continue;
                    }
                    if (variable->valueType == CQmrVariable.valueTypeId.BOOLEAN)
                    {
                        spec = FParameterType.GetId("YesNo");
                    }
                    CFamilyParamDef definition = new CFamilyParamDef(name, spec, FBuiltInParameterGroup.GetId("PG_GEOMETRY"));
                    definition.storageType = FamilyManager_StorageOf(spec);
                    string value = variable->value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    CTypeCatalogCreator.collectProductParameters((CQpd.partClassId)productFamily.partClassId, new CTypeCatalogProductData(definition, unit, spec, value), ref paramSet, familyDocument);
                }
            }
            return true;
        }

        /// <summary>
        /// The storage of a parameter of the spec: integers for Yes/No, doubles for the other kinds the model's
        /// variables have.
        /// </summary>
        private static StorageType FamilyManager_StorageOf(ForgeTypeId spec)
        {
            return spec == FParameterType.GetId("YesNo") ? StorageType.Integer : StorageType.Double;
        }
        /// <summary>
        /// Drops the conversion's references to documents, helpers and tables; the native models stay their
        /// owners'.
        /// </summary>
        private unsafe void releaseResources()
        {
            m_qmdRfaCreater = null;
            m_qmdRfaConstMgr = null;
            m_qmdRfaConnMgr = null;
            m_connectorHolders = null;
            m_rfaRefrencePlances = null;
            m_rfaViews = null;
            m_familyDoc = null;
            m_projectDoc = null;
            m_qm = null;
            m_qb = null;
            m_qmr = null;
            m_qmdRfaMainMdl = null;
            m_gm = null;
        }
    }
}
