/*
 * Returns fixed strings: a registry key path under the current-user hive and an application key,
 * each rebuilt on every call.
 */
namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Allows version specific code implementations.
    /// </summary>
    public class MagiRevitVersionInformation
    {
        public static string getBelvilixRegistryKeyName()
        {
            // The path ends in a backslash, so a value or subkey name can be appended directly.
            string belvilix_registry_key = @"HKEY_CURRENT_USER\Software\Welvidor Oy\BelviLix-RS\";
            return belvilix_registry_key;
        }

        public static string getAppRegKey()
        {
            string retStr = "2027_r2025";
            return retStr;
        }

    }

}
