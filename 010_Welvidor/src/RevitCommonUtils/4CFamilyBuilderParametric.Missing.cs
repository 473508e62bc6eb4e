using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    public partial class CFamilyBuilderParametric
    {
        /// <summary>
        /// Drops the radiator connector location table.
        /// </summary>
        private void cleanup()
        {
            m_connectorLocationTbl = null;
        }

        /// <summary>
        /// Adds the current product family (m_currentProductFamily) as a type: gets its Q-model from the
        /// product database (m_qb), updates it for the type (getUpdatedQmodel with
        /// CFamilyCreator.acceptedQmdParamsOfAllSizes); on the first type builds the family document by
        /// createCompleteFamily, on later ones only adds the family type and its values
        /// (setFamilyTypeParameters); then saves, loads into the project with projDocTr open and sets
        /// m_currentType to the new FamilySymbol. False on failure (traced).
        /// </summary>
        public override bool addType(Transaction projDocTr)
        {
            throw new NotImplementedException("phase B: build a parametric product type and load it");
        }

        /// <summary>
        /// Makes the whole parametric family in completeFamilyDocument: a new document from the product's
        /// template (familyTemplate under m_templateFolder; nested and radial-array templates from
        /// m_genericNestedTemplateName / m_genericRadialArrayTemplateName), the geometry of the Revit-shaped
        /// model by CQmd2013ToRfa (reference planes, dimensions, parameters, solids, connectors, sub-models),
        /// failures of the transactions handled by CGeomFailPreprocessor, the 2D symbol (add2DSymbol), the
        /// type parameters and the post steps (runPostHandlings). Messages go to result. False on failure.
        /// </summary>
        public override bool createCompleteFamily(ref Document completeFamilyDocument, ref COperationResult result)
        {
            throw new NotImplementedException("phase B: build the complete parametric family");
        }

        /// <summary>
        /// Sets the values of the current type (m_currentProductFamily) in m_familyDocument: the product
        /// database values by CProductFamily.setFamilyTypeParameters and the Q-model parameters of the type.
        /// </summary>
        public override bool setFamilyTypeParameters()
        {
            throw new NotImplementedException("phase B: set the current type's parameter values");
        }

        /// <summary>
        /// Runs the product family's own steps after the family is built (linkConnectors, connector
        /// parameters, runPostRFACreationOperations with the updated Q-model; for radiators the connector
        /// location table m_connectorLocationTbl). False when one fails.
        /// </summary>
        protected override bool runPostHandlings()
        {
            throw new NotImplementedException("phase B: run the product family's post steps");
        }

        /// <summary>
        /// Evaluates the Q-model qm for the current product family (its QModelParams and geometry build
        /// flags, CGmModelBuilder.setDetailMode) and keeps only the model parameters named in acceptedParams
        /// (the parameters all sizes share). False when the model cannot be evaluated.
        /// </summary>
        protected unsafe override bool getUpdatedQmodel(CQmodel* qm, CWszArray* acceptedParams)
        {
            throw new NotImplementedException("phase B: evaluate the Q-model for the current type");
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
            throw new NotImplementedException("phase B: record failing elements, drop warnings");
        }
    }
}
