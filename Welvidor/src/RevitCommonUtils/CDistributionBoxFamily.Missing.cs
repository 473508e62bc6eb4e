namespace Welvidor.RevitCommonUtils
{
    public partial class CDistributionBoxFamily
    {
        /// <summary>
        /// Reads the product's outer dimensions from the product database (zero when it has none).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_dimensions = readProductItem<CQpdSize>(qb, true);
        }

        /// <summary>
        /// Releases the product dimensions the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            freeProductItem(ref m_dimensions);
        }
    }
}
