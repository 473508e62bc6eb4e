using System;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils.RFAValidation
{
    public partial class RFAValidationManager
    {
        /// <summary>
        /// Phase B: validates an open family document into result: its product parameters
        /// (ValidateParameters) and, for a family made from a product model, its geometry against the model
        /// (the family's stored product data evaluated with qGeometryLevelForConversion, compared by
        /// CQmdRfaGeometryComparer: solids, connectors, sub-model references, copy arrays).
        /// </summary>
        private void ValidateFamily(Document familyDocument, ref COperationResult result)
        {
            throw new NotImplementedException("phase B: validate the family's parameters and geometry");
        }
    }
}
