using System;

namespace Welvidor.RevitCommonUtils
{
    public partial class CGmModelBuilder
    {
        /// <summary>
        /// Builds the static geometry model gm (a zeroed model, NativeXml.New) of the product productId of part
        /// class pcId from the product database m_qb: fills gm's primitive arrays (boxes, cylinders, collars,
        /// curves, layers, connection points; mm, degrees) with the product's geometry model. The stand-in's
        /// database holds a static product's model as the native library built it (in detail mode), so
        /// paramValues, catMode and forceCATConversion change nothing, and hwndOwner shows no dialog. False when
        /// the product is missing, of another part class, or has no geometry model.
        /// </summary>
        public unsafe bool buildGmModel(HWND__* hwndOwner, CQpd.partClassId pcId, char* productId, sbyte* paramValues, CGmModel* gm, bool catMode, bool forceCATConversion)
        {
            string id = new string(productId);
            CQbProduct* product = NativeMethods.QB_getProduct(m_qb, id);
            if (product == null)
            {
                return false;
            }
            bool ofClass = QpdUtils.productPartClassId(product) == (int)pcId;
            NativeXml.Free(product);
            string gmModelXml = ofClass ? NativeMethods.QB_getProductItem(m_qb, id, "CGmModel") : null;
            if (gmModelXml == null)
            {
                return false;
            }
            NativeXml.Fill(gm, gmModelXml);
            GC.KeepAlive(this);
            return true;
        }
    }
}
