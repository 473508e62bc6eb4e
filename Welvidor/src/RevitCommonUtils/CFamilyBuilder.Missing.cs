using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
	public abstract partial class CFamilyBuilder
    {
        /// <summary>
        /// A builder of the family of productFamily (its first type) for the project projectDocument, from
        /// the family templates under templateFolder and the product database qb; 2D symbol texts get the
        /// font and width factor.
        /// </summary>
        protected unsafe CFamilyBuilder(Autodesk.Revit.ApplicationServices.Application app, Document projectDocument, string templateFolder, CQbase* qb, CProductFamily productFamily, string fontFamily, double widthFactor)
        {
            m_app = app;
            m_projectDocument = projectDocument;
            m_templateFolder = templateFolder;
            m_qb = qb;
            m_currentProductFamily = productFamily;
            m_productFamilies = new List<CProductFamily> { productFamily };
            m_fontFamily = fontFamily;
            m_widthFactor = widthFactor;
            m_isFirstType = true;
            m_isLastType = true;
            m_isSymbolUpdate = false;
        }

        /// <summary>
        /// Drops the builder's references to the documents, types and families it worked on (the builder
        /// owns none of them).
        /// </summary>
        private void cleanup()
        {
            m_familyDocument = null;
            m_projectDocument = null;
            m_currentType = null;
            m_currentProductFamily = null;
            m_productFamilies = null;
            m_familyInProject = null;
        }

        /// <summary>
        /// Makes m_familyDocument from the current product family's template: its own familyTemplate, or the
        /// generic template of its part class, host type, geometry type and category
        /// (CTemplateResourceReaderXML), under m_templateFolder; keeps the nested and radial-array template
        /// names, gives the family the template definition's category, and adds the parameters of that
        /// category and the part class (CFamilyDocumentManger.addParamsToRfa; a failure there is a warning in
        /// result); clears the Q-model text kept by CQmodelRfaTester. False, with an error in result, when there
        /// is no template.
        /// </summary>
        protected bool createFamilyDocument(ref COperationResult result)
        {
            CProductFamily productFamily = m_currentProductFamily;
            RFAValidation.CQmodelRfaTester.instance().clear();
            CTemplateResourceReaderXML templateReader = new CTemplateResourceReaderXML(m_app, productFamily.partClassId, productFamily.hostType, productFamily.familyGeometryType, (BuiltInCategory)productFamily.rfaCategory);
            if (!templateReader.loadParametersToProperties())
            {
                result.addMessage(COperationResultMessage.MessageType.Error, productFamily.productId, "No family template for part class " + productFamily.partClassId);
                return false;
            }
            string templateName = productFamily.familyTemplate ?? templateReader.GenaricTemplateName;
            m_genericNestedTemplateName = productFamily.nestedFamilyTemplateName ?? templateReader.GenericNestedTemplateName;
            m_genericRadialArrayTemplateName = productFamily.radialArrayFamilyTemplateName ?? templateReader.GenericRadialArrayTemplateName;
            try
            {
                m_familyDocument = m_app.NewFamilyDocument(Path.Combine(m_templateFolder, templateName));
            }
            catch (Exception ex)
            {
                result.addMessage(COperationResultMessage.MessageType.Error, productFamily.productId, "Family template " + templateName + ": " + ex.Message);
                return false;
            }
            string errors = "";
            BuiltInCategory category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), templateReader.FamilyCategory);
            using (Transaction transaction = new Transaction(m_familyDocument, "Add family parameters"))
            {
                transaction.Start();
                if (ElemId.GetCategoryValue(m_familyDocument.OwnerFamily.FamilyCategory.Id) != category)
                {
                    m_familyDocument.OwnerFamily.FamilyCategory = Category.GetCategory(m_familyDocument, category);
                }
                if (CFamilyDocumentManger.addParamsToRfa(m_familyDocument, category, productFamily.partClassId, productFamily.hostType, productFamily.familyGeometryType, ref errors) == null)
                {
                    result.addMessage(COperationResultMessage.MessageType.Warning, productFamily.productId, errors);
                }
                transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Names the family type of the current product family (its symbolName): the template's type is
        /// renamed for the first type, a new type is made for the others; and gives the type the product's
        /// identity, the family parameters of its part class (CParamId.PartTypeId), product id
        /// (CParamId.ProductId) and database version (CParamId.VersionID) that the family has. In the caller's
        /// transaction.
        /// </summary>
        protected void setFamilyType()
        {
            FamilyManager manager = m_familyDocument.FamilyManager;
            string typeName = m_currentProductFamily.symbolName;
            FamilyType existing = manager.TypesList.FirstOrDefault(t => t.Name == typeName);
            if (existing != null)
            {
                manager.CurrentType = existing;
            }
            else if (m_isFirstType && manager.CurrentType != null)
            {
                manager.RenameCurrentType(typeName);
            }
            else
            {
                manager.NewType(typeName);
            }
            CParamDefs paramDefs = CParamDefs.instance(m_app);
            FamilyParameter partType = manager.get_Parameter(paramDefs.definition(CParamId.PartTypeId).name);
            FamilyParameter productId = manager.get_Parameter(paramDefs.definition(CParamId.ProductId).name);
            FamilyParameter version = manager.get_Parameter(paramDefs.definition(CParamId.VersionID).name);
            if (partType != null)
            {
                CParameterManager.setFamilyTypeParameter(m_familyDocument, partType, m_currentProductFamily.partClassId);
            }
            if (productId != null)
            {
                CParameterManager.setFamilyTypeParameter(m_familyDocument, productId, m_currentProductFamily.productId);
            }
            if (version != null && m_currentProductFamily.qbVersionId != null)
            {
                CParameterManager.setFamilyTypeParameter(m_familyDocument, version, m_currentProductFamily.qbVersionId);
            }
        }

        /// <summary>
        /// Places the current product family's 2D symbol and additional symbol in m_familyDocument (water
        /// points through addWaterPointSymbols): the symbol models (m_currentProductFamily.mcs2Dsymbol /
        /// mcsAdditional2Dsymbol), or else the .rfa files twoDFilename / additionalTwoDFilename, placed at the
        /// origin of the plan view by CFamilyCreator.placeSymbolTo3DRFA, their text and label parameters tied
        /// to the family by addTextAndLabelTwoDSymbolParameters. On a symbol update (m_isSymbolUpdate) the
        /// instances of the symbol placed before are deleted first. True when there was no symbol or it was
        /// placed.
        /// </summary>
        protected unsafe bool add2DSymbol()
        {
            CProductFamily productFamily = m_currentProductFamily;
            CWaterPointFamily waterPoint = productFamily as CWaterPointFamily;
            if (waterPoint != null)
            {
                return addWaterPointSymbols(waterPoint, ref m_familyDocument, productFamily.twoDFilename, productFamily.additionalTwoDFilename, m_templateFolder, productFamily.mcs2Dsymbol, productFamily.mcsAdditional2Dsymbol, m_isSymbolUpdate, m_fontFamily, m_widthFactor);
            }
            return place2DSymbol(productFamily, ref m_familyDocument, productFamily.mcs2Dsymbol, productFamily.twoDFilename, m_templateFolder, XYZ.Zero, m_isSymbolUpdate, m_fontFamily, m_widthFactor)
                && place2DSymbol(productFamily, ref m_familyDocument, productFamily.mcsAdditional2Dsymbol, productFamily.additionalTwoDFilename, m_templateFolder, XYZ.Zero, m_isSymbolUpdate, m_fontFamily, m_widthFactor);
        }

        /// <summary>
        /// Places a water point's 2D symbol and its additional symbol (e.g. the second outlet) in the family
        /// document, from the symbol models or, when they are null, from the .rfa files twoDFilename and
        /// additionalTwoDFilename: the symbol at the water point's offset (dx2D, dy2D), the additional one the
        /// symbol gap further along X (mm at 1:50). isSymbolUpdate replaces symbols placed before. False when
        /// a symbol could not be made or placed.
        /// </summary>
        public static unsafe bool addWaterPointSymbols(CWaterPointFamily productFamily, ref Document familyDocument, string twoDFilename, string additionalTwoDFilename, string templateFolder, CMcSymbolModel* mcs2Dsymbol, CMcSymbolModel* mcsAdditional2Dsymbol, bool isSymbolUpdate, string fontFamily, double widthFactor)
        {
            double toFeet = UnitUtils.ConvertToInternalUnits(50.0, UnitTypeId.Millimeters);
            XYZ origin = new XYZ(productFamily.dx2DinMMat1to50 * toFeet, productFamily.dy2DinMMat1to50 * toFeet, 0.0);
            XYZ additionalOrigin = origin.Add(new XYZ(productFamily.symbolGapInMMat1To50 * toFeet, 0.0, 0.0));
            return place2DSymbol(productFamily, ref familyDocument, mcs2Dsymbol, twoDFilename, templateFolder, origin, isSymbolUpdate, fontFamily, widthFactor)
                && place2DSymbol(productFamily, ref familyDocument, mcsAdditional2Dsymbol, additionalTwoDFilename, templateFolder, additionalOrigin, isSymbolUpdate, fontFamily, widthFactor);
        }

        /// <summary>
        /// Places one 2D symbol (the model, or else the .rfa file) at origin in the plan view and ties its
        /// parameters to the family's. True when there is neither.
        /// </summary>
        private static unsafe bool place2DSymbol(CProductFamily productFamily, ref Document familyDocument, CMcSymbolModel* symbolModel, string rfaPath, string templateFolder, XYZ origin, bool isSymbolUpdate, string fontFamily, double widthFactor)
        {
            if (symbolModel == null && string.IsNullOrEmpty(rfaPath))
            {
                return true;
            }
            string symbolName = symbolModel != null ? new string(Module1.hkh(symbolModel)) : Path.GetFileNameWithoutExtension(rfaPath);
            View view = new CRfaView(familyDocument).planView;
            FamilyInstance symbolInstance = null;
            bool placed = false;
            if (isSymbolUpdate)
            {
                deleteSymbolInstances(familyDocument, symbolName);
            }
            if (symbolModel != null)
            {
                placed = CFamilyCreator.placeSymbolTo3DRFA(ref familyDocument, symbolModel, templateFolder, origin, XYZ.BasisX, ref symbolInstance, view, true, string.Empty, fontFamily, widthFactor);
            }
            else
            {
                Family family = null;
                using (Transaction transaction = new Transaction(familyDocument, "Load 2D symbol"))
                {
                    transaction.Start();
                    family = StaticUtils.loadFamilyFromDisk(familyDocument, BuiltInCategory.OST_GenericAnnotation, rfaPath);
                    transaction.Commit();
                }
                placed = family != null && CFamilyCreator.placeSymbolTo3DRFA(ref familyDocument, family.LookupSymbol(), origin, XYZ.BasisX, ref symbolInstance, view);
            }
            if (!placed)
            {
                return false;
            }
            using (Transaction transaction = new Transaction(familyDocument, "2D symbol parameters"))
            {
                transaction.Start();
                bool tied = addTextAndLabelTwoDSymbolParameters(familyDocument, symbolInstance.Symbol, productFamily.partClassId, productFamily.twoDtemplateType);
                transaction.Commit();
                return tied;
            }
        }

        /// <summary>
        /// Deletes the instances of the 2D symbol family of the name placed in the family document.
        /// </summary>
        private static void deleteSymbolInstances(Document familyDocument, string symbolName)
        {
            List<ElementId> placed = new FilteredElementCollector(familyDocument).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(instance => instance.Symbol.Family.Name == symbolName).Select(instance => instance.Id).ToList();
            if (placed.Count == 0)
            {
                return;
            }
            using (Transaction transaction = new Transaction(familyDocument, "Delete 2D symbol"))
            {
                transaction.Start();
                foreach (ElementId id in placed)
                {
                    familyDocument.Delete(id);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds to paramSet (by name) the family parameters the product's 2D symbols contribute to the type
        /// catalog: the family parameters that the parameters of the 2D symbol types (generic annotations)
        /// placed in familyDocument are tied to, as addTextAndLabelTwoDSymbolParameters made them, each as a
        /// CFamilyParamDef with its spec, unit and the current type's value bound to the part class.
        /// </summary>
        public static bool setRfaParameters(Document familyDocument, CProductFamily productFamily, ref SortedDictionary<string, CFamilyParamDef> paramSet)
        {
            FamilyManager manager = familyDocument.FamilyManager;
            IEnumerable<FamilySymbol> twoDSymbols = new FilteredElementCollector(familyDocument).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(symbol => symbol.Category != null && ElemId.GetCategoryValue(symbol.Category.Id) == BuiltInCategory.OST_GenericAnnotation);
            foreach (FamilySymbol twoDSymbol in twoDSymbols)
            {
                foreach (Parameter param in twoDSymbol.Parameters)
                {
                    FamilyParameter familyParam = manager.GetAssociatedFamilyParameter(param);
                    if (familyParam == null || paramSet.ContainsKey(familyParam.Definition.Name))
                    {
                        continue;
                    }
                    CFamilyParamDef paramDef = new CFamilyParamDef(familyParam.Definition.Name, familyParam.Definition.GetDataType(), familyParam.Definition.GetGroupTypeId());
                    paramDef.storageType = familyParam.StorageType;
                    paramDef.specTypeId = familyParam.Definition.GetDataType();
                    paramDef.unitTypeId = familyParam.StorageType == StorageType.Double ? familyParam.GetUnitTypeId() : null;
                    paramDef.partClassBindings.Add(new CPartClassBinding(productFamily.partClassId, familyParam.IsInstance, false, typeValue(manager, familyParam), ""));
                    paramSet.Add(paramDef.name, paramDef);
                }
            }
            return true;
        }

        /// <summary>
        /// The current type's value of the family parameter as text (doubles in internal units).
        /// </summary>
        internal static string typeValue(FamilyManager manager, FamilyParameter familyParam)
        {
            FamilyType type = manager.CurrentType;
            switch (familyParam.StorageType)
            {
                case StorageType.Double:
                    return Convert.ToString(type.AsDouble(familyParam), System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    return Convert.ToString(type.AsInteger(familyParam));
                case StorageType.ElementId:
                    return type.AsElementId(familyParam)?.ToString();
                default:
                    return type.AsString(familyParam);
            }
        }

        /// <summary>
        /// The product family's own steps after the family is built (linkConnectors, connector parameters,
        /// runPostRFACreationOperations with the type's Q-model, null for a static family) on m_familyDocument,
        /// in one transaction. False when one fails.
        /// </summary>
        protected unsafe bool runPostHandlings(CQmodel* qmodel)
        {
            using (Transaction transaction = new Transaction(m_familyDocument, "Post handlings"))
            {
                transaction.Start();
                bool result = m_currentProductFamily.linkConnectors();
                m_currentProductFamily.setConnectorParams(m_familyDocument);
                m_currentProductFamily.setConduitConnectorParams(m_familyDocument);
                result = m_currentProductFamily.runPostRFACreationOperations(ref m_familyDocument, qmodel) && result;
                transaction.Commit();
                return result;
            }
        }
    }
}
