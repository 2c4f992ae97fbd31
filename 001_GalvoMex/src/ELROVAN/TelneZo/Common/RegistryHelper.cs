/*
 * Picks the HKLM subkey path for the settings, using the direct path when that key opens and
 * falling back to the Wow6432Node path.
 */
using Microsoft.Win32;

namespace ELROVAN.TelneZo.Common
{
    class RegistryHelper
    {
        public static string PF_REGISTRY_BASE
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ELROVAN Software\TelneZo\"))
                {
                    if (key != null)
                    {
                        return @"SOFTWARE\ELROVAN Software\TelneZo\";
                    }
                }

                // This fallback is returned without checking that the key exists.
                return @"SOFTWARE\Wow6432Node\ELROVAN Software\TelneZo\";
            }
        }
    }
}
