using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal partial class context_node_wide
    {
        /// <summary>
        /// Frees the wide copy of the string the node holds.
        /// </summary>
        private void FreeNode()
        {
            Marshal.FreeHGlobal(_ip);
            _ip = 0;
        }
    }
}
