namespace SolteVex.Properties
{
    /// <summary>
    /// Strongly typed access to the embedded resources SolteVex.Properties.Resources (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SolteVex.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Drawing.Bitmap Import16x16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Import16x16", Culture);

        internal static global::System.Drawing.Bitmap Import32x32 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Import32x32", Culture);

        internal static global::System.Drawing.Bitmap logo => (global::System.Drawing.Bitmap)ResourceManager.GetObject("logo", Culture);
    }
}
