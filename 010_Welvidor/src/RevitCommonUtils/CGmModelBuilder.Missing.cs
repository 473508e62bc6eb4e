using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CGmModelBuilder
    {
        /// <summary>
        /// Phase B: builds the static geometry model gm of the product productId of part class pcId from the
        /// product database m_qb: evaluates its Q-model (with the "name=value" list paramValues when not
        /// null) in detail mode (setDetailMode with catMode and forceCATConversion) and fills gm's primitive
        /// arrays (boxes, cylinders, collars, curves, layers, connection points; mm, degrees). hwndOwner owns
        /// any dialog. False when the product or its model is missing.
        /// </summary>
        public unsafe bool buildGmModel(HWND__* hwndOwner, CQpd.partClassId pcId, char* productId, sbyte* paramValues, CGmModel* gm, bool catMode, bool forceCATConversion)
        {
            throw new NotImplementedException("phase B: build the static geometry model of a product");
        }
    }
}
