namespace Welvidor.RevitCommonUtils
{
    public partial class CDistributionBoxFamily
    {
        /// <summary>
        /// Releases the product dimensions the family holds.
        /// </summary>
        private unsafe void disposeUnmanaged()
        {
            if (m_dimensions != null)
            {
                NativeXml.Free(m_dimensions);
                m_dimensions = null;
            }
        }
    }
}
