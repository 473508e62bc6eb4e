namespace Welvidor.RevitCommonUtils
{
    public partial class CPipeDeviceFamily
    {
        /// <summary>
        /// A pipe device family holds nothing of its own to release.
        /// </summary>
        private void disposeManaged()
        {
        }
    }
}
