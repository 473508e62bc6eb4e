using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    internal partial class CQmd2013ToRfa
    {
        /// <summary>
        /// Phase B: the entry of the parametric conversion. Converts the Revit-shaped model of the Q-model qm
        /// (evaluated for the product family's current type; its CQmodelRfa) into the family document
        /// familyDoc (made by the builder from the product's template): keeps projectDoc, qb,
        /// productFamily and the template folder and nested / radial-array template names; makes the
        /// sub-models' nested families first (from nestedTemplateName under templateFolder, each by
        /// createOneRfa with isSubModel, loaded into familyDoc and placed by their sub-model references,
        /// with linear and radial copy arrays and their parameters mapped, the m_submodel* tables), then
        /// the main model by createOneRfa. isFirstType / isLastType tell whether the type is the first or
        /// last of the family. False on failure (traced).
        /// </summary>
        public unsafe bool createRfa(Document projectDoc, CQbase* qb, CQmodel* qm, CProductFamily productFamily, string templateFolder, string nestedTemplateName, string radialArrayTemplateName, ref Document familyDoc, bool isFirstType, bool isLastType)
        {
            throw new NotImplementedException("phase B: convert the Q-model into the family document");
        }

        /// <summary>
        /// Phase B: names the main family's current type after the product family (symbolName), making the
        /// type when the family has none, and keeps its name in m_familyTypeName.
        /// </summary>
        private void setMainFamilyType()
        {
            throw new NotImplementedException("phase B: set the main family's type");
        }

        /// <summary>
        /// Phase B: gives a nested (sub-model) family its single type, named by its unique sub-model id.
        /// False when the type cannot be made.
        /// </summary>
        private bool setNestedFamilyType()
        {
            throw new NotImplementedException("phase B: set the nested family's type");
        }

        /// <summary>
        /// Phase B: adds a family parameter for each variable of the model (CQmrVariable: name, kind, value,
        /// instance or type), with the unit and spec of revitUnitForQmdUnit (duct and pipe connector size
        /// parameters by the two lists), Yes/No ones in the group changedYesNoParameterGroup gives, and sets
        /// the current type's values (lengths from mm, angles from degrees); keeps the length parameters in
        /// m_dblTypeParams / m_dblTypeParams_Values. Variables not accepted for all sizes
        /// (CFamilyCreator.acceptedQmdParamsOfAllSizes) are purged unless variablePurgingDisabled is set.
        /// </summary>
        private unsafe void addParameterValuesFromQmdRfa(CQmodelRfa* qmdRfaMdl, List<string> pipeConnectorParams, List<string> ductConnectorParams)
        {
            throw new NotImplementedException("phase B: family parameters and values from the model's variables");
        }

        /// <summary>
        /// Phase B: the subcategory of the family's category with the name, made (inside the open
        /// transaction) when it does not exist yet.
        /// </summary>
        private static Category subCategoryByName(Document familyDoc, string name, Transaction transaction)
        {
            throw new NotImplementedException("phase B: find or make a subcategory of the family's category");
        }

        /// <summary>
        /// Phase B: adds the reference planes of the model's rotating coordinate system (m_rotating_CsId)
        /// and the model line axes (subcategory modelLineSubCategoryName, visibility by the
        /// ModelLinesVisible parameter) that nested instances are placed on.
        /// </summary>
        private unsafe void addRefPlanesForCS(CQmodelRfa* qmdRfaMdl)
        {
            throw new NotImplementedException("phase B: reference planes of the rotating coordinate system");
        }

        /// <summary>
        /// Phase B: joins the solid forms made by the family creater and cuts the solids with the void forms
        /// that overlap them (CombineElements for forms of one subcategory).
        /// </summary>
        private unsafe void joinAndCutSolids(CQmodelRfa* qmdRfaMdl)
        {
            throw new NotImplementedException("phase B: join the solids and cut them with the voids");
        }

        /// <summary>
        /// Phase B: sets the formulas of the family parameters from the formulas of the model's variables
        /// (CQmrVariable.formula, in Revit's formula syntax), skipping those Revit refuses (traced);
        /// projectDoc is the project the family goes to.
        /// </summary>
        private unsafe void addParameterFormulasFromQmdRfa(Document projectDoc, Document familyDoc, CQmodelRfa* qmdRfaMdl)
        {
            throw new NotImplementedException("phase B: family parameter formulas from the model's variables");
        }

        /// <summary>
        /// Phase B: the name of the Yes/No family parameter that switches the level of detail on (the shared
        /// parameter definitions of CParamDefs give it for LOD300, LOD350 and LOD400).
        /// </summary>
        private static string LODParamName(LODLevel level, Autodesk.Revit.ApplicationServices.Application application)
        {
            throw new NotImplementedException("phase B: the LOD switch parameter's name");
        }

        /// <summary>
        /// Phase B: the name of the LOD switch parameter that follows LODParamName by formula (for LOD350
        /// the one driven by "and(LOD350, not(BBVIS))").
        /// </summary>
        private static string LODParamNameAlias(LODLevel level)
        {
            throw new NotImplementedException("phase B: the alias LOD switch parameter's name");
        }

        /// <summary>
        /// Phase B: collects into paramSet (by name) the family parameters the Q-model qm gives a type of the
        /// product family for the type catalog: its variables accepted for all sizes (acceptedParams), as
        /// CFamilyParamDef with spec, unit (revitUnitForQmdUnit) and the type's value, found in familyDocument;
        /// radiator connector location parameters go by radiatorConnectorLocationTable. isSubModel for a
        /// nested model's variables.
        /// </summary>
        public static unsafe bool getQmodelParameterSet(Document familyDocument, CQmodel* qm, bool isSubModel, CProductFamily productFamily, SortedDictionary<string, CFamilyParamDef> paramSet, List<string> radiatorConnectorLocationTable, CWszArray* acceptedParams)
        {
            throw new NotImplementedException("phase B: the type catalog parameters of a Q-model");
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
