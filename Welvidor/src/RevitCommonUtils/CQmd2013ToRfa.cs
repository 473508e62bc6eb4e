/*
 * Builds one Revit family document from a native model description, and maps description
 * parameters onto Revit parameter groups, specs and units. createOneRfa drives the work. It stores
 * the family document and fresh view, creator and constraint helpers in instance fields. In a
 * first transaction it then sets the family type, parameter values, LOD parameters, materials,
 * reference planes and their dimensions. Solids are created after that commit, and a second
 * transaction joins and cuts them, adds connector holders and connectors for main families, and
 * marks submodel families shared. Material sets collect across calls in a static dictionary shared
 * by all instances, keyed by the unique submodel id.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Unit.ForgeSupport;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CQmd2013ToRfa : IDisposable
    {
#region PUBLIC_METHODS

        #region PUBLIC_QMD_STATIC_METHODS

        /// <summary>
        /// Picks the group for a yes/no parameter by an exact, case-sensitive name match: "CZON1"
        /// and "MZON1" to "MZON6" go to PG_VISIBILITY, and any other name goes to PG_GRAPHICS. For
        /// example, "MZON3" gives visibility, while "mzon3", "MZON7" or null give graphics.
        /// </summary>
        public static ForgeTypeId changedYesNoParameterGroup(string qmdParamName)
        {
            string[] zones = new string[]{ "CZON1", "MZON1", "MZON2", "MZON3", "MZON4", "MZON5", "MZON6" };
            bool isZone = false;
            // The loop does not stop at a match; a later entry cannot set the flag back to false,
            // so the result is the same.
            foreach (string z in zones)
            {
                if (qmdParamName == z)
                {
                    isZone = true;
                }
            }
            ForgeTypeId retVal;
            if (isZone)
            {
                retVal = FBuiltInParameterGroup.GetId("PG_VISIBILITY");
            }
            else
            {
                retVal = FBuiltInParameterGroup.GetId("PG_GRAPHICS");
            }
            return retVal;
        }

        /// <summary>
        /// Sets unit and spec from the native variable's value type; the name is read from the
        /// native record as a null-terminated string and is used only for doubles. The pointer must
        /// be valid for the duration of the call.
        /// </summary>
        unsafe public static void revitUnitForQmdUnit(CQmrVariable* qmdVariable, List<string> ductConnectorParams, List<string> pipeConnectorParams
                                                     ,ref ForgeTypeId unit
                                                     ,ref ForgeTypeId spec
                                                     )
        {
            string name = new string(qmdVariable->name);
            CQmrVariable.valueTypeId varType = qmdVariable->valueType;
            switch (varType)
            {
                case CQmrVariable.valueTypeId.DOUBLE:
                    // The duct list is checked before the pipe list, so a name found in both gets
                    // DuctSize; a double in neither list is a plain Length, and every double is in
                    // millimeters.
                    if (ductConnectorParams.Contains(name))
                    {
                        spec = SpecTypeId.DuctSize;
                    }
                    else if (pipeConnectorParams.Contains(name))
                    {
                        spec = SpecTypeId.PipeSize;
                    }
                    else
                    {
                        spec = SpecTypeId.Length;
                    }
                    unit = UnitTypeId.Millimeters;
                    break;
                // Booleans, integers and enumerations all become unitless Number specs; only
                // angles carry a unit, degrees-minutes, while their spec is still Number.
                case CQmrVariable.valueTypeId.BOOLEAN:     
                    unit = null;
                    spec = SpecTypeId.Number;
                    break;
                case CQmrVariable.valueTypeId.ANGLE:    
                    unit = UnitTypeId.DegreesMinutes;     
                    spec = SpecTypeId.Number;
                    break;
                case CQmrVariable.valueTypeId.INTEGER:
                    unit = null;
                    spec = SpecTypeId.Number;
                    break;
                case CQmrVariable.valueTypeId.ENUMERATION:     
                    unit = null;     
                    spec = SpecTypeId.Number;
                    break;
                // Any other value type leaves both unit and spec null, so callers must be ready
                // for a null spec.
                default:     
                    unit = null;     
                    spec = null;     
                    break;
            }
        }


#endregion PUBLIC_QMD_STATIC_METHODS

#region PUBLIC_QMD_NONSTATIC_METHODS

        // Default is minus one (-1).
        public static int variablePurgingDisabled = -1;

        // Default is minus one (-1).
        public static int overrideRevitAutoDim = -1;

        /// <summary>
        /// Static and shared by every instance; createOneRfa adds one entry per unique submodel id,
        /// and the first set stored for an id is kept on later calls.
        /// </summary>
        public static Dictionary<string, CQmdRfaMaterialSet> mainAndSubModelsMaterialSet = new Dictionary<string, CQmdRfaMaterialSet>();

        public static string modelLineSubCategoryName = "MCSubModelLineAxes";
        public static List<string> usedZoneSubCategories = new List<string>();

        private static string m_ModelLinesVisibleParameterName = "ModelLinesVisible";

        #endregion PUBLIC_QMD_NONSTATIC_METHODS

#endregion PUBLIC_METHODS

#region PRIVATE_METHODS

        /// <summary>
        /// Fills familyDoc from rfa in two transactions, with solid creation between them, and
        /// reassigns the per-call helper fields on every call. It returns false only when
        /// setNestedFamilyType fails, which leaves the first transaction disposed without a commit;
        /// otherwise it returns true. isFirstType and isLastType matter only for main families,
        /// where formulas are added only when both are true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private bool createOneRfa(CQmodelRfa *rfa, ref Document familyDoc
                                        , [MarshalAs(UnmanagedType.U1)] bool isSubModel, CProductFamily productFamily
                                        , [MarshalAs(UnmanagedType.U1)] bool isFirstType, [MarshalAs(UnmanagedType.U1)] bool isLastType)
        {
            m_familyDoc = familyDoc;
    
            // The view and family-creator helpers are built on the document before zone
            // subcategories are loaded into it.
            m_rfaViews = new CRfaView(m_familyDoc);

            m_qmdRfaCreater = new CQmdToRfaFamilyCreater(m_familyDoc, m_rfaViews, m_rotating_CsId, productFamily);

            if (isSubModel)
            {
                // Only submodel families load zone subcategories, taken from ZoneSubCategories.rfa
                // in the template folder; this happens before this method opens any transaction.
                CQmdToRfaUtils.loadZoneSubcategoriesByTemplate(m_templateFolder + "\\ZoneSubCategories.rfa", ref m_familyDoc);
            }

            using (Transaction qmdToRfaTransaction = new Transaction(m_familyDoc, "Preparations before creating solids"))
            {
                    qmdToRfaTransaction.Start();

                    // Main families get their main type set; submodels use a nested type, and a
                    // failure there ends the whole call with false.
                    if (!isSubModel)
                    {     

                        setMainFamilyType();
                    }
                    else
                    {
                           if (!setNestedFamilyType()) 
                           {
                               return false;
                           }

                                                            
                    }

                    // For submodels both connector name lists stay empty when passed on to
                    // addParameterValuesFromQmdRfa.
                    List<string> pipeConnectorParams = new List<string>();

                    List<string> ductConnectorParams = new List<string>();


                    if (!isSubModel)
                    {
                        CQmdToRfaConnectorManager.getConnectorParameterNames(rfa, ref pipeConnectorParams, ref ductConnectorParams);
                    }

                    addParameterValuesFromQmdRfa(rfa, pipeConnectorParams, ductConnectorParams);


                    // This tests the description's own type, not isSubModel, so a main model whose
                    // type is SUBMODEL also gets LOD parameters and a material set here.
                    if (rfa->type == CQmodelRfa.Type.SUBMODEL)
                    {

                        addLODParameters(m_familyDoc, isSubModel);

                        // Only the main family creates the LOD300 and LOD350 subcategories.
                        if (!isSubModel)
                        {
                            subCategoryByName(m_familyDoc, CMcProductLODDefinitions.SubCategoryNameForLOD(LODLevel.LOD300), qmdToRfaTransaction);
                            subCategoryByName(m_familyDoc, CMcProductLODDefinitions.SubCategoryNameForLOD(LODLevel.LOD350), qmdToRfaTransaction);
                        }
                        CQmdRfaMaterialSet materialSet = new CQmdRfaMaterialSet();

                        materialSet.addMaterials(m_familyDoc, rfa, qmdToRfaTransaction);

                        string subModelUniqueId = uniqueSubmodelId;

                        // addMaterials has already run in this document; the dictionary only keeps
                        // the first set stored for this id.
                        if (mainAndSubModelsMaterialSet.ContainsKey(subModelUniqueId) == false)
                        {
                            mainAndSubModelsMaterialSet.Add(subModelUniqueId, materialSet);
                        }

                    }

                    m_qmdRfaCreater.addRefPlanesFromQmdRfa(rfa);

                    addRefPlanesForCS(rfa);

                    // Regenerates after the reference planes are added, before the plane
                    // collection and constraint manager are built on them and dimensions are
                    // placed.
                    m_familyDoc.Regenerate();


                    m_rfaRefrencePlances = new CRfaRefrencePlane(m_familyDoc);

                    m_qmdRfaConstMgr = new CQmdToRfaConstraintsManager(m_familyDoc, m_rfaViews, m_rfaRefrencePlances, 0, m_qb, m_productFamily, this);

                    if (rfa->type == CQmodelRfa.Type.SUBMODEL)
                    {
                        // The constraint manager treats a model as a submodel only when its type
                        // is SUBMODEL and partId > 0; for example, SUBMODEL with partId 0 counts
                        // as main.
                        m_qmdRfaConstMgr.isSubModel = (rfa->partId > 0) ? true : false;
                    }
                    else
                    {
                        m_qmdRfaConstMgr.isSubModel = false;
                    }

                    m_qmdRfaConstMgr.addDimToRefPlanes(rfa);

                    // Committed before createSolids, which runs with no transaction of this method
                    // open.
                    qmdToRfaTransaction.Commit();

                    m_qmdRfaCreater.createSolids                                    (rfa, uniqueSubmodelId);

                    using (Transaction joinCutAndConnectorTransaction = new Transaction(m_familyDoc, "Join and cut solids. Connector creations. etc."))
                    {
                        // Connector creation requires two transactions.

                        joinCutAndConnectorTransaction.Start();

                        joinAndCutSolids(rfa);

                        // Stays null for submodels, which get no extra holders.
                        List<CRfaElement> extraConnectorHolders = null;

                        if (!isSubModel)
                         {

                            // Water points take their connectors from the model description when
                            // the family marks them so; otherwise they get no standard holders.
                            bool waterPointConnectorsByQMD = false; // Default when not true

                            if (productFamily.partClassId == (int)CQmdToRfaUtils.rfaPartClassId.kWaterPoint)
                            {
                                CWaterPointFamily waterPointFamily = productFamily as CWaterPointFamily;
                                waterPointConnectorsByQMD = waterPointFamily.isConnectorsByQmd;
                            }

                            // The condition groups as (not a radiator valve and not a water point
                            // without description connectors) or device type "F". Type "F" therefore
                            // always gets standard holders, even for a radiator valve.
                            m_connectorHolders = null;
                            if (productFamily.partClassId != (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValve
                                && productFamily.partClassId != (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValveDev
                                && (productFamily.partClassId != (int)CQmdToRfaUtils.rfaPartClassId.kWaterPoint || waterPointConnectorsByQMD)
                                || productFamily.deviceType == "F")
                            {
                                m_connectorHolders = CQmdToRfaConnectorManager.addConnectorHolders(m_familyDoc, rfa, false, true);
                            }
                            else if(productFamily.partClassId == (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValve 
                                    || productFamily.partClassId == (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValveDev)
                            {
                                CQmdToRfaConnectorManager.handleRadiatorConnectors(m_familyDoc, rfa, productFamily, m_projectDoc, m_currentFamily);
                            }
                            
                            // Extra holders are added for every main family, whatever its class.
                            extraConnectorHolders = CQmdToRfaConnectorManager.addConnectorHolders                 (m_familyDoc, rfa, true, false);

                            // The holders are committed, and the same transaction is reopened
                            // before connectors are attached to them.
                            joinCutAndConnectorTransaction.Commit();

                            joinCutAndConnectorTransaction.Start();

                        }

                        if (!isSubModel)
                        {
                            // Radiator valves get no standard connectors or holder constraints
                            // here, even when type "F" gave them holders.
                            if (productFamily.partClassId != (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValve
                                && productFamily.partClassId != (int)CQmdToRfaUtils.rfaPartClassId.kRadiatorValveDev)
                            {
                                CQmdToRfaConnectorManager.addConnectors               (m_familyDoc, rfa, m_connectorHolders, productFamily, false, true);

                                m_qmdRfaConstMgr.addConstrainsToConectorHolders(rfa, m_connectorHolders);
                            }

                    
                            // Extra connectors are added and then constrained to their holders, in
                            // the same order as the standard ones.
                            CQmdToRfaConnectorManager.addConnectors                   (m_familyDoc, rfa, extraConnectorHolders,  productFamily, true,  false);

                            m_qmdRfaConstMgr.addConstrainsToConectorHolders(rfa, extraConnectorHolders);

                            CQmdToRfaConnectorManager.setInstallationConnectorHostPlaneData(m_familyDoc, rfa);
                        }

                        if (isSubModel)
                        {
                            // A submodel family has its FAMILY_SHARED property set to 1 and
                            // FAMILY_WORK_PLANE_BASED set to 0; despite its name, visibleParam
                            // holds the work-plane-based property.
                            Parameter isSubComponentParam = m_familyDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_SHARED);

                            isSubComponentParam.Set(1);

                            Parameter visibleParam = m_familyDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED);

                            visibleParam.Set(0);
                        }
                        // && binds tighter than ||, so formulas are added for any submodel, or for
                        // a main family only when this call is both its first and last type. For
                        // example, in a three-type family the first call (first true, last false)
                        // adds none.
                        if ( isSubModel || isFirstType && isLastType)
                        {
                          addParameterFormulasFromQmdRfa(m_projectDoc, m_familyDoc, rfa);
                        }

                        joinCutAndConnectorTransaction.Commit();

                        // Keeps this instance reachable until the second transaction is done.
                        GC.KeepAlive(this);
                    }
            }
            return true;
        }


        /// <summary>
        /// Adds the LOD visibility yes/no type parameters and their formulas to familyDocument, and
        /// always returns true. For the main family, it first adds the shared EnableLOD350 and
        /// EnableLOD200 parameters, sets both to 0, and drives BBVIS from EnableLOD200 when both
        /// exist. A LOD parameter that already exists is left as it is, formula included; formulas
        /// are set only on newly added parameters of the main family.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private static bool addLODParameters(Document familyDocument, [MarshalAs(UnmanagedType.U1)] bool isSubModel)
        {
            string LOD300Param = LODParamName(LODLevel.LOD300, familyDocument.Application);
            string LOD350Param = LODParamName(LODLevel.LOD350, familyDocument.Application);

            string LOD350ParamAlias = LODParamNameAlias(LODLevel.LOD350);
            
            string LOD400Param = LODParamName(LODLevel.LOD400, familyDocument.Application);

            // BBVIS is looked up by name and may be absent; when it is absent, the formulas below
            // drop their not(BBVIS) term.
            string LODConditionParam = "BBVIS";

            if (!isSubModel)
            {
                List<CSharedParamId> ids = new List<CSharedParamId>();

                ids.Add(CSharedParamId.EnableLOD350); 
                ids.Add(CSharedParamId.EnableLOD200);

                using (CParameterManager mgr = new CParameterManager(familyDocument))
                {
                    mgr.addSharedFamilyParameters(ids, BuiltInCategory.INVALID, 0);
                }
            }

            FamilyParameter LODConditionFP = familyDocument.FamilyManager.get_Parameter(LODConditionParam);

            if (!isSubModel)
            {
                CSharedParamDef def = CParamDefs.instance(familyDocument.Application).definition(CSharedParamId.EnableLOD200);

                FamilyParameter param200 = null;
                if (def != null)
                {
                    Guid guid = def.guid;
                    param200 = familyDocument.FamilyManager.get_Parameter(guid);
                }
                if (LODConditionFP != null && param200 != null)
                {
                    // BBVIS gets the formula of the EnableLOD200 name, so it follows that flag;
                    // with the flag at 0, BBVIS is false.
                    familyDocument.FamilyManager.Set(param200, 0);
                    familyDocument.FamilyManager.SetFormula(LODConditionFP, param200.Definition.Name);
                }

            }

            if (!isSubModel)
            {
                CParamDefs paramsDef = CParamDefs.instance(familyDocument.Application);
                CSharedParamDef def350 = paramsDef.definition(CSharedParamId.EnableLOD350);

                Guid guid350;
                // Unlike EnableLOD200, the EnableLOD350 definition is used without a null test.
                guid350 = def350.guid;

                FamilyParameter param350 = familyDocument.FamilyManager.get_Parameter(guid350);

                familyDocument.FamilyManager.Set(param350, 0);

            }

            FamilyParameter LOD350_REFTEXT = familyDocument.FamilyManager.get_Parameter(LOD350ParamAlias);

            if (LOD350_REFTEXT == null)
            {
                LOD350_REFTEXT = ForgeCalls.FamilyManager_AddParameter(familyDocument.FamilyManager,
                                                                   LOD350ParamAlias,                       // Parameter name
                                                                   FBuiltInParameterGroup.GetId("PG_GRAPHICS"), // Parameter group
                                                                   FParameterType.GetId("YesNo"),               // Parameter type
                                                                   false);                                 // Instance parameter

                if (!isSubModel)
                {
                    string formula350 = null;
                    if (LODConditionFP != null)
                    {
                        // With BBVIS present this gives, for example, "and(<LOD350
                        // name>,not(BBVIS))"; without BBVIS, the alias just equals the LOD350
                        // parameter.
                        formula350 = "and(" + LOD350Param + "," + "not(" + LODConditionParam + "))";
                    }
                    else
                    {
                        formula350 = LOD350Param;
                    }

                    familyDocument.FamilyManager.SetFormula(LOD350_REFTEXT, formula350);
                }
            }

            // This variable holds the LOD300 parameter; it gets the formula not(BBVIS) only when
            // BBVIS exists, and no formula otherwise.
            FamilyParameter LOD200_REFTEXT = familyDocument.FamilyManager.get_Parameter(LOD300Param);
            if (LOD200_REFTEXT == null)
            {
                LOD200_REFTEXT = ForgeCalls.FamilyManager_AddParameter(familyDocument.FamilyManager,
                                                                         LOD300Param,                            // Parameter name
                                                                         FBuiltInParameterGroup.GetId("PG_GRAPHICS"),  // Parameter group
                                                                         FParameterType.GetId("YesNo"),                // Parameter type
                                                                         false);                                  // Instance parameter
                if (!isSubModel)
                {
                    string formula200 = null;
                    if (LODConditionFP != null)
                    {
                        formula200 = "not(" + LODConditionParam + ")";
                        familyDocument.FamilyManager.SetFormula(LOD200_REFTEXT, formula200);
                    }
                }
            }

            FamilyParameter LOD400_REFTEXT = familyDocument.FamilyManager.get_Parameter(LOD400Param);
            if (LOD400_REFTEXT == null)
            {
                LOD400_REFTEXT = ForgeCalls.FamilyManager_AddParameter(familyDocument.FamilyManager,
                                                                         LOD400Param,                            // Parameter name
                                                                         FBuiltInParameterGroup.GetId("PG_GRAPHICS"),  // Parameter group
                                                                         FParameterType.GetId("YesNo"),                // Parameter type
                                                                         false);                                  // Instance parameter
                if (!isSubModel)
                {
                    string formula400 = null;
                    if (LODConditionFP != null)
                    {
                        // The LOD400 parameter is on when either LOD300 or LOD350 is on, and BBVIS
                        // is off. For example, with BBVIS false and LOD300 true it is true; when
                        // BBVIS is absent, only the or() part remains.
                        formula400 = "and(" + "or(" + LOD300Param + "," + LOD350Param + ")" + "," + "not(" + LODConditionParam + "))";
                    }
                    else
                    {
                        formula400 = "or(" + LOD300Param + "," + LOD350Param + ")";
                    }
                    familyDocument.FamilyManager.SetFormula(LOD400_REFTEXT, formula400);
                }
            }

            return true;
        }

#endregion PRIVATE_METHODS

#region IDISPOSABLE


        /// <summary>
        /// releaseResources runs only on an explicit Dispose (disposing true); a call with false
        /// does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        /// <summary>
        /// Releases resources and then suppresses finalization of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
#endregion IDISPOSABLE

#region PRIVATE_VARIABLES

        private Autodesk.Revit.ApplicationServices.Application m_revit;

        private Autodesk.Revit.DB.Document m_familyDoc;
        private Document m_projectDoc;
        private Autodesk.Revit.Creation.FamilyItemFactory m_familyCreator;

        private Autodesk.Revit.DB.Family m_familyInProj;
        private Autodesk.Revit.DB.Family m_currentFamily;

        private ReferencePlane m_CL_refPlane;

        /// <summary>
        /// Passed to the family creator on every createOneRfa call.
        /// </summary>
        private int m_rotating_CsId;


        private unsafe CQmodel *m_qm;
        private unsafe CQbase *m_qb;
        private unsafe CQmodelRfa *m_qmr;

        private unsafe CQmodelRfa* m_qmdRfaMainMdl;

        private unsafe CGmModel *m_gm;


        private CProductFamily m_productFamily;

        private CQmdToRfaFamilyCreater m_qmdRfaCreater;
        private CQmdToRfaConstraintsManager m_qmdRfaConstMgr;

        /// <summary>
        /// Reset to null on each main-family call and set only when standard holders are added;
        /// submodel calls leave it unchanged.
        /// </summary>
        private List<CRfaElement> m_connectorHolders;

        private CQmdToRfaConnectorManager m_qmdRfaConnMgr;

        private CRfaRefrencePlane m_rfaRefrencePlances;

        private CRfaView m_rfaViews;

        private string m_familyTypeName;

        private List<Autodesk.Revit.DB.FamilyParameter> m_dblTypeParams;
        private List<double> m_dblTypeParams_Values;

        private Dictionary<int, string> m_submodelIdToNestedFamilyName;
        private string m_templateFolder;
        private string m_nestedTemplateName;
        private string m_radialArrayTemplateName;

        private Dictionary<int, Autodesk.Revit.DB.ElementId> m_submodelReferenceIdToNestedFamilyInstanceId;
        private Dictionary<int, XYZ> m_submodelReferenceIdToNestedFamilyInstanceReferenceDirection;



        private Dictionary<string, Dictionary<string, double>> m_submodelIdToNestedFamilyInstanceParameterNameToValue;

        private Dictionary<int, List<string>> m_submodelReferenceIdToNestedFamilyParameterNames;
        private Dictionary<int, Dictionary<string, string>> m_submodelReferenceIdToNestedFamilyParameterNameToHostFamilyParameterName;
        private Dictionary<int, Dictionary<string, double>> m_submodelReferenceIdToNestedFamilyParameterNameToConstantValue;
        private Dictionary<int, string> m_submodelReferenceIdToNestedFamilyUniqueId;
        private Dictionary<int, List<Tuple<string, string>>> m_submodelReferenceIdToMaterialColorParameterNameMappings;

        private List<int> m_submodelIds;

        /// <summary>
        /// Read-only here through uniqueSubmodelId, and used by createOneRfa as the key into the
        /// static material-set dictionary.
        /// </summary>
        private string m_uniqueSubmodelId;

        public string uniqueSubmodelId
        {
            get
            {
                string retVal = m_uniqueSubmodelId;
                return retVal;
            }
        }

#endregion PRIVATE_VARIABLES

    }
}
