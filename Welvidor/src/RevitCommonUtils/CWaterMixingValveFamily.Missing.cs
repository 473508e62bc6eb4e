namespace Welvidor.RevitCommonUtils
{
    public partial class CWaterMixingValveFamily
    {
        /// <summary>
        /// A mixing valve family holds nothing of its own to release.
        /// </summary>
        private void disposeManaged()
        {
            disposeUnmanaged();
        }

        private void disposeUnmanaged()
        {
        }
    }
}
