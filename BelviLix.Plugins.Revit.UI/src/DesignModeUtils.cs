using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BelviLix.Plugins.Revit.UI
{
    public static class DesignModeUtils
    {
        /// <summary>
        /// True when the process's main module is named devenv, ignoring case. Evaluated once, when
        /// the class initializes.
        /// </summary>
        private static readonly bool designMode = string.Equals(Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName), "devenv", System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Determines if Visual Studio is in designer mode for design time evaluation.
        /// </summary>
        public static bool IsDesignModeControl(this Control control) => designMode;

        /// <summary>
        /// Determines if Visual Studio is in designer mode for design time evaluation.
        /// </summary>
        public static bool IsDesignMode => designMode;
    }
}
