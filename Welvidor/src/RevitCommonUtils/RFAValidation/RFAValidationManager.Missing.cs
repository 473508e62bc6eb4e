using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class RFAValidationManager
    {
        /// <summary>
        /// Validates an open family document into result: its product parameters (ValidateParameters) and,
        /// when the family was made from a product model, its geometry against that model: the Q-model text
        /// the conversion collected (CQmodelRfaTester), evaluated with qGeometryLevelForConversion and compared
        /// by CQmdRfaGeometryComparer (solids, connectors, sub-model references, copy arrays).
        /// </summary>
        private unsafe void ValidateFamily(Document familyDocument, ref COperationResult result)
        {
            ValidateParameters(familyDocument, ref result);
            string qmodelText = CQmodelRfaTester.instance().collectedQmdData();
            if (string.IsNullOrWhiteSpace(qmodelText))
            {
                return;
            }
            CQmodel* qm = NativeMethods.createQmodel(qmodelText.Trim(), (int)m_qGeometryLevelForConversion, null);
            if (qm == null || qm->rfa == null)
            {
                result.addMessage(COperationResultMessage.MessageType.Error, familyDocument.Title, "The product model could not be evaluated");
                NativeMethods.destroyQmodel(qm);
                return;
            }
            try
            {
                using (CQmdRfaGeometryComparer comparer = new CQmdRfaGeometryComparer(qm->rfa, familyDocument))
                {
                    comparer.compareSolids(ref result);
                    comparer.compareConnectors();
                    comparer.compareNestedInstances(ref result);
                    comparer.compareArrays(ref result);
                }
            }
            finally
            {
                NativeMethods.destroyQmodel(qm);
            }
        }
    }
}
