namespace Welvidor.RevitCommonUtils
{
    public partial class CElectricalFamily
    {
        /// <summary>
        /// Reads the product's outer dimensions from the product database (zero when it has none).
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_dimensions = readProductItem<CQpdSize>(qb, true);
        }

        private void disposeManaged()
        {
            disposeUnmanaged();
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
