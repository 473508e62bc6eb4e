using Microsoft.Win32;

namespace BelviLix.Plugins.Application.Converters
{
    /// <summary>
    /// Values the plug-ins keep for the user under HKEY_CURRENT_USER.
    /// </summary>
    public static class WinRegistryReader
    {
        /// <summary>
        /// Creates the key when it is missing and writes the value as a DWORD.
        /// </summary>
        public static void WriteRegistryCurrentUser(string keyName, string valueName, int data)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue(valueName, data, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// A missing key or value gives the type's default (0 for int).
        /// </summary>
        public static T GetRegistryValueDataCurrentUser<T>(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                object value = key?.GetValue(valueName);
                return value == null ? default(T) : (T)System.Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
