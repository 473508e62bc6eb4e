namespace SolteVex.Properties
{
    /// <summary>
    /// Strongly typed access to the embedded resources SolteVex.Properties.LocalizedLanguage (LocalizedLanguage.resx).
    /// </summary>
    internal class LocalizedLanguage
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("SolteVex.Properties.LocalizedLanguage", typeof(LocalizedLanguage).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string strCommandImportAHU => ResourceManager.GetString("strCommandImportAHU", Culture);

        internal static string strCommandImportAHUDescription => ResourceManager.GetString("strCommandImportAHUDescription", Culture);

        internal static string strCommandImportAHUTooltip => ResourceManager.GetString("strCommandImportAHUTooltip", Culture);

        internal static string strCommandInsertAHUName => ResourceManager.GetString("strCommandInsertAHUName", Culture);

        internal static string strCommandUpdateAHUName => ResourceManager.GetString("strCommandUpdateAHUName", Culture);

        internal static string strCommandValidateAHUName => ResourceManager.GetString("strCommandValidateAHUName", Culture);

        internal static string strSelectAHU => ResourceManager.GetString("strSelectAHU", Culture);

        internal static string strValidateAHUIsOK => ResourceManager.GetString("strValidateAHUIsOK", Culture);

        internal static string strValidateAHUNotConnectedToDucts => ResourceManager.GetString("strValidateAHUNotConnectedToDucts", Culture);

        internal static string strValidateNoPartFound => ResourceManager.GetString("strValidateNoPartFound", Culture);

        internal static string strValidateUnitIsNotCalculated => ResourceManager.GetString("strValidateUnitIsNotCalculated", Culture);
    }
}
