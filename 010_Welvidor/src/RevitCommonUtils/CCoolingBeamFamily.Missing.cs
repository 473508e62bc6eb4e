namespace Welvidor.RevitCommonUtils
{
    public partial class CCoolingBeamFamily
    {
        private void disposeManaged()
        {
            disposeUnmanaged();
        }

        /// <summary>
        /// Releases the duct size and the air arrow symbol model the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            if (m_ductSize != null)
            {
                NativeXml.Free(m_ductSize);
                m_ductSize = null;
            }
            if (m_airArrowSymbol != null)
            {
                NativeMethods.deleteSymbolModel(m_airArrowSymbol, 1);
                m_airArrowSymbol = null;
            }
        }
    }
}
