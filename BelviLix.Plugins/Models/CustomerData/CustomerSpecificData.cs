/*
 * Each property reads through Current when it is called, so its value always follows whichever
 * customer was created last rather than one captured earlier.
 */
namespace BelviLix.Plugins.Models.CustomerData
{
    /// <summary>The current customer's data (CustomerData.CustomerSpecificData) as the platform parts read it.</summary>
    public static class CustomerSpecificData
    {
        /// <summary>
        /// Before any customer exists, every read builds a new empty CustomerData, so the
        /// properties below return null strings and false flags instead of throwing.
        /// </summary>
        private static CustomerData Current => CustomerData.CustomerSpecificData ?? new CustomerData();

        public static string ApplicationName => Current.ApplicationName;
        public static string ApplicationNameAndVersion => Current.ApplicationNameAndVersion;
        /// <summary>
        /// Unlike the other strings here, this one never returns null: a missing manufacturer name
        /// becomes an empty string.
        /// </summary>
        public static string ManufacturerName => Current.ManufacturerName ?? string.Empty;
        public static string ManufacturerId => Current.ManufacturerId;
        public static string ModuleId => Current.ModuleId;
        public static string ModuleName => Current.ModuleName;
        public static string MessageBoxCaption => Current.MessageBoxCaption;
        public static string XRecordApplicationName => Current.XRecordApplicationName;
        public static string XRecordVariableName => Current.XRecordVariableName;
        public static string SymbolDbPath => Current.SymbolDbPath;
        public static string SharedParamFilename => Current.SharedParamFilename;
        public static string SharedParamGroupName => Current.SharedParamGroupName;
        public static bool AllowMultiBoundarySpaceSelection => Current.AllowMultiBoundarySpaceSelection;
        public static bool UseNewInsertProductsView => Current.UseNewInsertProductsView;
    }
}
