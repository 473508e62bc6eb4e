namespace Welvidor.RevitCommonUtils
{
    public partial class CCoolingBeamFamily
    {
        /// <summary>
        /// Reads the beam's duct connection size and its air arrow symbol model (none when the product has no 2D
        /// symbol model) from the product database.
        /// </summary>
        protected override unsafe void initRfaParams(CQbase* qb)
        {
            m_ductSize = readProductItem<CQpdDuctSize>(qb, true);
            m_airArrowSymbol = readProductItem<CMcSymbolModel>(qb, false);
        }

        private void disposeManaged()
        {
            disposeUnmanaged();
        }

        /// <summary>
        /// Releases the duct size and the air arrow symbol model the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            freeProductItem(ref m_ductSize);
            freeSymbolModel(ref m_airArrowSymbol);
        }
    }
}
