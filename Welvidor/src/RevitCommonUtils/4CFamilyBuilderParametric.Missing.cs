using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderParametric
    {
        /// <summary>
        /// The Q-model of the current type, evaluated by createUpdatedQmodel; released after the type is made.
        /// </summary>
        private unsafe CQmodel* m_updatedQmodel;

        public unsafe CFamilyBuilderParametric(Autodesk.Revit.ApplicationServices.Application app, Document projectDocument, string templateFolder, CQbase* qb, CProductFamily productFamily, string fontFamily, double widthFactor)
            : base(app, projectDocument, templateFolder, qb, productFamily, fontFamily, widthFactor)
        {
        }

        /// <summary>
        /// Drops the radiator connector location table and releases the Q-model of the current type.
        /// </summary>
        private unsafe void cleanup()
        {
            m_connectorLocationTbl = null;
            releaseUpdatedQmodel();
        }

        /// <summary>
        /// Adds the current product family (m_currentProductFamily) as a type: on the first type builds the
        /// family document by createCompleteFamily, on later ones evaluates the type's Q-model and adds the
        /// family type with its values (setFamilyTypeParameters). The family document (familyDocument) stays
        /// open for CFamilyCreator to save and load. False on failure (the messages traced).
        /// </summary>
        public override unsafe bool addType(Transaction projDocTr)
        {
            COperationResult result = new COperationResult();
            bool done;
            if (m_isFirstType)
            {
                Document completeFamilyDocument = null;
                done = createCompleteFamily(ref completeFamilyDocument, ref result);
            }
            else
            {
                done = createUpdatedQmodel(ref result) && setFamilyTypeParameters();
            }
            releaseUpdatedQmodel();
            foreach (COperationResultMessage message in result)
            {
                StaticUtils.traceError(m_app, "CFamilyBuilderParametric::addType: " + message.objectId + ": " + message.description);
            }
            if (done)
            {
                m_isFirstType = false;
            }
            return done;
        }

        /// <summary>
        /// Makes the whole parametric family in completeFamilyDocument: the Q-model of the product evaluated
        /// for the type (createUpdatedQmodel), a new document from the product's template
        /// (createFamilyDocument, with the nested and radial-array template names), the geometry of the
        /// Revit-shaped model by CQmd2013ToRfa.createRfa (reference planes, dimensions, parameters, solids,
        /// connectors, sub-models, the type named after the product), the 2D symbol (add2DSymbol), the type's
        /// parameter values (setFamilyTypeParameters) and the post steps (runPostHandlings). The model's text
        /// is kept in CQmodelRfaTester for RFAValidationManager. Messages go to result. False on failure.
        /// </summary>
        public override unsafe bool createCompleteFamily(ref Document completeFamilyDocument, ref COperationResult result)
        {
            CProductFamily productFamily = m_currentProductFamily;
            if (!createUpdatedQmodel(ref result) || !createFamilyDocument(ref result))
            {
                return false;
            }
            RFAValidation.CQmodelRfaTester.instance().clear();
            RFAValidation.CQmodelRfaTester.instance().collect(productFamily.qpdProductQmodelStr);
            Document familyDoc = m_familyDocument;
            using (CQmd2013ToRfa converter = new CQmd2013ToRfa())
            {
                if (!converter.createRfa(m_projectDocument, m_qb, m_updatedQmodel, productFamily, m_templateFolder, m_genericNestedTemplateName, m_genericRadialArrayTemplateName, ref familyDoc, m_isFirstType, m_isLastType))
                {
                    result.addMessage(COperationResultMessage.MessageType.Error, productFamily.productId, "The product model could not be converted into a family");
                    return false;
                }
            }
            m_familyDocument = familyDoc;
            completeFamilyDocument = familyDoc;
            if (!add2DSymbol())
            {
                result.addMessage(COperationResultMessage.MessageType.Warning, productFamily.productId, "The 2D symbol was not placed");
            }
            if (!setFamilyTypeParameters())
            {
                result.addMessage(COperationResultMessage.MessageType.Error, productFamily.productId, "The type parameters could not be set");
                return false;
            }
            if (!runPostHandlings())
            {
                result.addMessage(COperationResultMessage.MessageType.Warning, productFamily.productId, "A post step of the family failed");
            }
            return true;
        }

        /// <summary>
        /// Sets the values of the current type (m_currentProductFamily, made or named by setFamilyType) in
        /// m_familyDocument: the product database values by CProductFamily.setFamilyTypeParameters and the
        /// values of the type's Q-model variables (m_updatedQmodel: lengths from mm, angles from degrees,
        /// Yes/No and numbers as integers) to the family parameters of their names that no formula drives.
        /// </summary>
        public override unsafe bool setFamilyTypeParameters()
        {
            using (Transaction transaction = new Transaction(m_familyDocument, "Set type parameters"))
            {
                transaction.Start();
                setFamilyType();
                FamilyManager manager = m_familyDocument.FamilyManager;
                if (m_updatedQmodel != null && m_updatedQmodel->rfa != null)
                {
                    CQmodelRfa* model = m_updatedQmodel->rfa;
                    for (int i = 0; i < model->variablesCount; i++)
                    {
                        CQmrVariable* variable = model->variables + i;
                        FamilyParameter familyParam = manager.get_Parameter(new string(variable->name));
                        if (familyParam == null || !string.IsNullOrEmpty(familyParam.Formula))
                        {
                            continue;
                        }
                        if (familyParam.StorageType == StorageType.Double)
                        {
                            ForgeTypeId unit = variable->valueType == CQmrVariable.valueTypeId.ANGLE ? UnitTypeId.Degrees : UnitTypeId.Millimeters;
                            manager.Set(familyParam, variable->valueType == CQmrVariable.valueTypeId.DOUBLE || variable->valueType == CQmrVariable.valueTypeId.ANGLE ? UnitUtils.ConvertToInternalUnits(variable->value, unit) : variable->value);
                        }
                        else if (familyParam.StorageType == StorageType.Integer)
                        {
                            manager.Set(familyParam, (int)Math.Round(variable->value));
                        }
                    }
                }
                if (!m_currentProductFamily.setFamilyTypeParameters(m_qb, m_familyDocument, manager.CurrentType))
                {
                    transaction.RollBack();
                    return false;
                }
                transaction.Commit();
                return true;
            }
        }

        /// <summary>
        /// The product family's own post steps, with the type's Q-model.
        /// </summary>
        protected override unsafe bool runPostHandlings()
        {
            return runPostHandlings(m_updatedQmodel);
        }

        /// <summary>
        /// Sets the detail mode of the Q-model qm, evaluated for the current product family with its build
        /// flags, by CGmModelBuilder.setDetailMode (catalogue mode when the flags keep the CAT user items, the
        /// family's forced CAT conversion). The variables not in acceptedParams are purged by the conversion
        /// (CQmd2013ToRfa). False when the model has no Revit-shaped model or its load type gives no detail
        /// mode of its own.
        /// </summary>
        protected unsafe override bool getUpdatedQmodel(CQmodel* qm, CWszArray* acceptedParams)
        {
            bool catMode = CGeometryLevelForConversion.getQmdCATValue(m_currentProductFamily.qGeometryLevelForConversion) == 1;
            bool detailModeSet = CGmModelBuilder.setDetailMode(qm, catMode, m_currentProductFamily.forcedCATConversion);
            return detailModeSet && qm->rfa != null;
        }

        /// <summary>
        /// Evaluates the current product family's Q-model (its Q-model text with its build flags and the
        /// parameter values of its size, qmodelParamValues) into
        /// m_updatedQmodel and updates it for the type (getUpdatedQmodel with
        /// CFamilyCreator.acceptedQmdParamsOfAllSizes). False, with an error in result, when the product has
        /// no model; a model whose detail mode falls back gives a warning.
        /// </summary>
        private unsafe bool createUpdatedQmodel(ref COperationResult result)
        {
            CProductFamily productFamily = m_currentProductFamily;
            releaseUpdatedQmodel();
            if (!string.IsNullOrEmpty(productFamily.qpdProductQmodelStr))
            {
                m_updatedQmodel = NativeMethods.createQmodel(productFamily.qpdProductQmodelStr, (int)productFamily.qGeometryLevelForConversion, productFamily.qmodelParamValues);
            }
            if (m_updatedQmodel == null || m_updatedQmodel->rfa == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error, productFamily.productId, "The product has no product model");
                return false;
            }
            if (!getUpdatedQmodel(m_updatedQmodel, CFamilyCreator.acceptedQmdParamsOfAllSizes))
            {
                result.addMessage(COperationResultMessage.MessageType.Warning, productFamily.productId, "The product model has no detail mode of its own");
            }
            return true;
        }

        private unsafe void releaseUpdatedQmodel()
        {
            if (m_updatedQmodel != null)
            {
                NativeMethods.destroyQmodel(m_updatedQmodel);
                m_updatedQmodel = null;
            }
        }
    }

    public partial class CGeomFailPreprocessor
    {
        /// <summary>
        /// Records the elements of the transaction's failures in m_failedElems and deletes the warnings, so
        /// that geometry that cannot be made is left out instead of stopping the family. Continue.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                m_failedElems.AddRange(failure.GetFailingElementIds());
                if (failure.GetSeverity() == FailureSeverity.Warning)
                {
                    failuresAccessor.DeleteWarning(failure);
                }
            }
            return FailureProcessingResult.Continue;
        }
    }
}
