using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GalvoMex
{
    /// <summary>
    /// Registry Helper Functions
    /// </summary>
    public static class RegistryOperations
    {
        /// <summary>
        /// Tries to the parse a registry Hive value.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <returns>True, if parsing was successful, otherwise false.</returns>
        public static bool TryParseHive(string hive, out RegistryHive registryHive)
        {
            // Initialize the Out value in case the method returns false
            registryHive = default(RegistryHive);

            // ToUpperInvariant makes the match case-insensitive, so "hkcu" and "HKCU" both parse.
            // A null hive throws here, because this method has no try block. Only three short
            // forms are accepted; any other short form, such as "HKU", falls through to false.
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                    registryHive = RegistryHive.CurrentUser;
                    return true;
                case "HKEY_CLASSES_ROOT":
                    registryHive = RegistryHive.ClassesRoot;
                    return true;
                case "HKEY_LOCAL_MACHINE":
                    registryHive = RegistryHive.LocalMachine;
                    return true;
                case "HKEY_USERS":
                    registryHive = RegistryHive.Users;
                    return true;
                case "HKEY_CURRENT_CONFIG":
                    registryHive = RegistryHive.CurrentConfig;
                    return true;
                case "HKLM":
                    registryHive = RegistryHive.LocalMachine;
                    return true;
                case "HKCR":
                    registryHive = RegistryHive.ClassesRoot;
                    return true;
                case "HKCU":
                    registryHive = RegistryHive.CurrentUser;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Constructs the unique Id from the given registry hive, view and key.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="view">The view.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>Uniqure ID</returns>
        public static string ConstructUniqueID(RegistryHive hive, RegistryView view, string key)
        {
            string viewString = view.ToString();
            // Default is resolved to the concrete view of the current process so that the same key
            // gives the same ID whether the caller passes Default or the matching explicit view.
            // For example, in a 64-bit process, CurrentUser + Default + "Software\X" gives
            // "Registry64_HKEY_CURRENT_USER\Software\X".
            string registryView = RegistryView.Default == view
                ? Environment.Is64BitProcess
                    ? RegistryView.Registry64.ToString()
                    : RegistryView.Registry32.ToString()
                : viewString;

            // The view prefix is separated from the path by an underscore. The IDs
            // "Registry32_..." and "Registry64_..." for the same path are therefore distinct,
            // because the two views can hold different data.
            return string.Format("{0}_{1}", registryView, ConstructFullRegKey(hive, key));
        }

        /// <summary>
        /// Constructs the full registry key from the given hive and key.
        /// </summary>
        /// <param name="hive">The hive.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>Full registry keyname</returns>
        public static string ConstructFullRegKey(RegistryHive hive, string key)
        {
            // The key is appended as given, with no trimming. For example, LocalMachine +
            // "Software\X" gives "HKEY_LOCAL_MACHINE\Software\X", and an empty key gives
            // "HKEY_LOCAL_MACHINE\" with a trailing backslash.
            return string.Format("{0}\\{1}", HiveToString(hive), key);
        }

        /// <summary>
        /// Splits the full registry key into respective Hive and registry key string.
        /// </summary>
        /// <param name="fullRegKey">The full reg key.</param>
        /// <param name="hive">The hive.</param>
        /// <param name="registryKey">The registry key.</param>
        /// <returns>True, if parsing was successful, otherwise false.</returns>
        public static bool SplitFullRegKey(string fullRegKey, out RegistryHive hive, out string registryKey)
        {
            // Initialize out values in case we want to return false
            hive = default(RegistryHive);
            // On every false return the caller sees the default hive and an empty key, never null.
            registryKey = string.Empty;

            try
            {
                // Null, empty or whitespace-only input is rejected before Split, so splitString[0]
                // is never read from a meaningless string.
                if (string.IsNullOrWhiteSpace(fullRegKey)) return false;

                // Split the registry keyname
                string[] splitString = fullRegKey.Split(new[] { '\\' });

                // Try to parse the hive string
                if (!TryParseHive(splitString[0], out hive))
                {
                    // The first path segment must be a hive name that TryParseHive accepts, either
                    // a long name or HKLM/HKCR/HKCU, in any letter case.
                    return false;
                }

                // join all the subParts back together to get the registry key
                registryKey = string.Join("\\", splitString, 1, splitString.Length - 1);

                // Split always yields at least one element, so the Join count of Length - 1 is
                // never negative. For example, "HKCU\Software\X" gives CurrentUser and
                // "Software\X", while "HKCU" alone gives CurrentUser and an empty key.
                return true;
            }
            catch (Exception exception)
            {
                // Exceptions are reported and then turned into a false return, so callers only
                // ever see the boolean.
                ExceptionHandler.HandleException(exception);
            }

            return false;
        }

        /// <summary>
        /// Converts a <see cref="RegistryHive"/> value into its friendly string presentation.
        /// </summary>
        /// <param name="registryHive">The Registry Hive.</param>
        /// <returns>Registry hive as string.</returns>
        public static string HiveToString(RegistryHive registryHive)
        {
            switch (registryHive)
            {
                case RegistryHive.CurrentUser:
                    return "HKEY_CURRENT_USER";
                case RegistryHive.ClassesRoot:
                    return "HKEY_CLASSES_ROOT";
                case RegistryHive.LocalMachine:
                    return "HKEY_LOCAL_MACHINE";
                case RegistryHive.Users:
                    return "HKEY_USERS";
                case RegistryHive.CurrentConfig:
                    return "HKEY_CURRENT_CONFIG";
                case RegistryHive.PerformanceData:
                    return "HKEY_PERFORMANCE_DATA";
                default:
                    // Any hive without its own case maps to the same name as PerformanceData.
                    // TryParseHive does not accept that name, so a full key built from such a hive
                    // cannot be split back into a hive.
                    return "HKEY_PERFORMANCE_DATA";
            }
        }

        /// <summary>
        /// Copies the sub key tree.
        /// </summary>
        /// <param name="sourceHive">The source hive.</param>
        /// <param name="registryFromKeyName">The registry key.</param>
        /// <param name="targetHive">The target hive.</param>
        /// <param name="targetKeyName">The target registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns><c>true</c> on success <c>false</c> otherwise</returns>
        public static bool CopySubKeyTree(RegistryHive sourceHive, string registryFromKeyName, RegistryHive targetHive, string targetKeyName, bool createVolatile = false)
        {
            return CopySubKeyTree(sourceHive, RegistryView.Default, registryFromKeyName, targetHive, RegistryView.Default, targetKeyName, createVolatile);
        }

        /// <summary>
        /// Copies the sub key tree.
        /// </summary>
        /// <param name="sourceHive">The source hive.</param>
        /// <param name="sourceView">The source view.</param>
        /// <param name="sourceKeyName">The source registry key.</param>
        /// <param name="targetHive">The target hive.</param>
        /// <param name="targetView">The target view.</param>
        /// <param name="targetKeyName">The target registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns><c>true</c> on success <c>false</c> otherwise</returns>
        public static bool CopySubKeyTree(RegistryHive sourceHive, RegistryView sourceView, string sourceKeyName, RegistryHive targetHive, RegistryView targetView, string targetKeyName, bool createVolatile = false)
        {
            bool returnValue = false;
            RegistryKey sourceRegistryKey = null;
            RegistryKey targetRegistryKey = null;

            try
            {
                // Exit when the source and target hive are the same.
                if (sourceHive == targetHive && sourceView == targetView && sourceKeyName == targetKeyName)
                {
                    ELROVANDiagnostics.TraceWarning("Aborting registry copy due source and target are the same! " + sourceKeyName);
                    return false;
                }

                // The source is opened read-only and is never created, so a missing source key
                // ends the copy with false and writes nothing.
                if (!OpenRegKey(sourceHive, sourceView, sourceKeyName, false, out sourceRegistryKey))
                {
                    ELROVANDiagnostics.TraceWarning("Aborting registry copy due opening source failed! " + sourceKeyName);
                    return false;
                }

                // The target is opened with create-if-missing, so the key and any missing parents
                // are created at the target path, volatile when createVolatile is set.
                if (!OpenRegKey(targetHive, targetView, targetKeyName, true, out targetRegistryKey, createVolatile))
                {
                    string exceptionMessage = string.Format("Destinationview: {0}\r\nDestinationhive: {1}\r\nDestinationKeyname: {2}\r\n",
                        targetView.ToString(),
                        targetHive.ToString(),
                        targetKeyName);
                    // This exception is caught by the handler below, so the method still returns
                    // false rather than throwing to the caller.
                    throw new ArgumentException(exceptionMessage, "Target opening failed!");
                }

                // copy all values
                string[] valueNames = sourceRegistryKey.GetValueNames();
                for (int valueNameIndex = 0; valueNameIndex < valueNames.Length; valueNameIndex++)
                {
                    string valueName = valueNames[valueNameIndex];
                    // DoNotExpandEnvironmentNames keeps "%VAR%" text as stored, so the copy
                    // carries the unexpanded string rather than the values from this machine.
                    object value = sourceRegistryKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    // Values that read back as null are skipped rather than written.
                    if (value != null)
                    {
                        // The source's value kind is written with it, so ExpandString and QWord
                        // values keep their kind.
                        targetRegistryKey.SetValue(valueName, value, sourceRegistryKey.GetValueKind(valueName));
                    }
                }

                // copy all sub keys...recursive!
                string[] subNames = sourceRegistryKey.GetSubKeyNames();
                for (int subNamesIndex = 0; subNamesIndex < subNames.Length; subNamesIndex++)
                {
                    string subName = subNames[subNamesIndex];

                    // Each level recurses with both paths extended by the same subkey name, so the
                    // target tree mirrors the source tree. The recursion depth equals the depth of
                    // the source tree.
                    if (!CopySubKeyTree(sourceHive,
                        sourceView,
                        string.Format(@"{0}\{1}", sourceKeyName, subName),
                        targetHive,
                        targetView,
                        string.Format(@"{0}\{1}", targetKeyName, subName),
                        createVolatile))
                    {
                        // The copy stops at the first subtree that fails. Values and subkeys
                        // already copied stay in the target; nothing is rolled back.
                        return false;
                    }
                }

                // True is reached only after every value and every subtree at this level has been
                // copied.
                returnValue = true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);

                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Renames a registry key.
        /// </summary>
        /// <param name="sourceHive">The source hive.</param>
        /// <param name="sourceKeyName">Name of the source registry key.</param>
        /// <param name="targetHive">The target hive.</param>
        /// <param name="targetKeyName">Name of the target registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns><c>true</c> on success <c>false</c> otherwise</returns>
        public static bool RenameRegistrykey(RegistryHive sourceHive, string sourceKeyName, RegistryHive targetHive, string targetKeyName, bool createVolatile = false)
        {
            // Both sides use RegistryView.Default, so the process bitness decides which view is
            // used.
            return RenameRegistrykey(sourceHive, RegistryView.Default, sourceKeyName, targetHive, RegistryView.Default, targetKeyName, createVolatile);
        }

        /// <summary>
        /// Renames a registry key.
        /// </summary>
        /// <param name="sourceHive">The source hive.</param>
        /// <param name="sourceView">The source view.</param>
        /// <param name="sourceKeyName">The name of the source registry key.</param>
        /// <param name="targetHive">The target hive.</param>
        /// <param name="targetView">The target view.</param>
        /// <param name="targetKeyName">The name of the target registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns><c>true</c> on success <c>false</c> otherwise</returns>
        public static bool RenameRegistrykey(RegistryHive sourceHive, RegistryView sourceView, string sourceKeyName, RegistryHive targetHive, RegistryView targetView, string targetKeyName, bool createVolatile = false)
        {
            bool returnValue = false;
            try
            {
                /* 1. Copy the registry key */
                if (CopySubKeyTree(sourceHive, sourceView, sourceKeyName, targetHive, targetView, targetKeyName, createVolatile))
                {
                    /* 2. Delete the source registry key */
                    returnValue = DeleteKey(sourceHive, sourceView, sourceKeyName);
                }
            }
            catch (Exception)
            {
                // Actually, we don't want an exception, instead we return true or false
            }

            return returnValue;
        }

        #region SetValue(s)

        /// <summary>
        /// Sets a registry string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetString(RegistryHive hive, string key, string name, string value, bool createVolatile = false)
        {
            // RegistryView.Default resolves to the 32-bit view in a 32-bit process on 64-bit
            // Windows.
            return SetString(hive, RegistryView.Default, key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetString(RegistryHive hive, RegistryView view, string key, string name, string value, bool createVolatile = false)
        {
            bool result = false;

            try
            {
                // The explicit String kind stores the text as REG_SZ, so "%VAR%" is kept literally
                // and is not flagged for expansion.
                result = SetRegistryObject(hive, view, key, name, value, RegistryValueKind.String, createVolatile);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Sets a registry string.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetString(RegistryLocation registryLocation, string name, string value, bool createVolatile = false)
        {
            return SetString(registryLocation.Hive, registryLocation.View, registryLocation.Key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a DWord registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The registry value name.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetDWord(RegistryHive hive, string key, string name, int value, bool createVolatile = false)
        {
            return SetDWord(hive, RegistryView.Default, key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a DWord registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The registry value name.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetDWord(RegistryHive hive, RegistryView view, string key, string name, int value, bool createVolatile = false)
        {
            bool result = false;

            try
            {
                // The value is stored as a 32-bit REG_DWORD. Negative ints are stored by their bit
                // pattern, so -1 is stored as 0xFFFFFFFF.
                result = SetRegistryObject(hive, view, key, name, value, RegistryValueKind.DWord, createVolatile);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Sets a DWord registry value.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetDWord(RegistryLocation registryLocation, string name, int value, bool createVolatile = false)
        {
            return SetDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry expand string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetExpandString(RegistryHive hive, string key, string name, string value, bool createVolatile = false)
        {
            return SetExpandString(hive, RegistryView.Default, key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry expand string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetExpandString(RegistryHive hive, RegistryView view, string key, string name, string value, bool createVolatile = false)
        {
            bool result = false;

            try
            {
                // The ExpandString kind marks the text for expansion on read, so "%TEMP%\x" is
                // expanded by readers that do not pass DoNotExpandEnvironmentNames.
                result = SetRegistryObject(hive, view, key, name, value, RegistryValueKind.ExpandString, createVolatile);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Sets a registry expand string.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetExpandString(RegistryLocation registryLocation, string name, string value, bool createVolatile = false)
        {
            return SetExpandString(registryLocation.Hive, registryLocation.View, registryLocation.Key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry multistring.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetMultiString(RegistryHive hive, string key, string name, string[] value, bool createVolatile = false)
        {
            return SetMultiString(hive, RegistryView.Default, key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry multistring.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetMultiString(RegistryHive hive, RegistryView view, string key, string name, string[] value, bool createVolatile = false)
        {
            bool result = false;

            try
            {
                // A null array, or a null element inside the array, makes SetValue throw. The
                // exception is reported and false is returned.
                result = SetRegistryObject(hive, view, key, name, value, RegistryValueKind.MultiString, createVolatile);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Sets a registry multistring.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetMultiString(RegistryLocation registryLocation, string name, string[] value, bool createVolatile = false)
        {
            return SetMultiString(registryLocation.Hive, registryLocation.View, registryLocation.Key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry binary data.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetBinary(RegistryHive hive, string key, string name, byte[] value, bool createVolatile = false)
        {
            return SetBinary(hive, RegistryView.Default, key, name, value, createVolatile);
        }

        /// <summary>
        /// Sets a registry binary data.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetBinary(RegistryHive hive, RegistryView view, string key, string name, byte[] value, bool createVolatile = false)
        {
            bool result = false;

            try
            {
                result = SetRegistryObject(hive, view, key, name, value, RegistryValueKind.Binary, createVolatile);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Sets a registry binary data.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool SetBinary(RegistryLocation registryLocation, string name, byte[] value, bool createVolatile = false)
        {
            return SetBinary(registryLocation.Hive, registryLocation.View, registryLocation.Key, name, value, createVolatile);
        }

        #endregion

        #region GetValue(S)

        /// <summary>
        /// Gets all sub key names of a specific registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>A list of sub key names.</returns>
        public static List<string> GetSubKeyNames(RegistryHive hive, string key)
        {
            return GetSubKeyNames(hive, RegistryView.Default, key);
        }

        /// <summary>
        /// Gets all sub key names of a specific registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>A list of sub key names.</returns>
        public static List<string> GetSubKeyNames(RegistryHive hive, RegistryView view, string key)
        {
            List<string> returnValue = new List<string>();

            try
            {
                RegistryKey registryKey;
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    // A missing key and a key with no subkeys both yield an empty list, so callers
                    // cannot tell them apart from the result.
                    returnValue.AddRange(registryKey.GetSubKeyNames());
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all sub key names of a specific registry key.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <returns>A list of sub key names.</returns>
        public static List<string> GetSubKeyNames(RegistryLocation registryLocation)
        {
            return GetSubKeyNames(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Gets all value names of a specific registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>A list of value names.</returns>
        public static List<string> GetValueNames(RegistryHive hive, string key)
        {
            return GetValueNames(hive, RegistryView.Default, key);
        }

        /// <summary>
        /// Gets all value names of a specific registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>A list of value names.</returns>
        public static List<string> GetValueNames(RegistryHive hive, RegistryView view, string key)
        {
            List<string> returnValue = new List<string>();

            try
            {
                RegistryKey registryKey;
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    // The default (unnamed) value, if present, appears here as an empty string.
                    returnValue.AddRange(registryKey.GetValueNames());
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all value names of a specific registry key.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <returns>A list of value names.</returns>
        public static List<string> GetValueNames(RegistryLocation registryLocation)
        {
            return GetValueNames(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Gets the value kind of a specific registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>The value kind of the registry value</returns>
        public static RegistryValueKind GetValueKind(RegistryHive hive, string key, string name)
        {
            return GetValueKind(hive, RegistryView.Default, key, name);
        }

        /// <summary>
        /// Gets the value kind of a specific registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>Registry value kind</returns>
        public static RegistryValueKind GetValueKind(RegistryHive hive, RegistryView view, string key, string name)
        {
            RegistryValueKind returnValue = RegistryValueKind.Unknown;

            try
            {
                RegistryKey registryKey;
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    // A missing value makes GetValueKind throw; the exception is reported and
                    // Unknown is returned, the same result as a missing key.
                    returnValue = registryKey.GetValueKind(name);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the value kind of a specific registry value.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>The value kind of the registry value</returns>
        public static RegistryValueKind GetValueKind(RegistryLocation registryLocation, string name)
        {
            return GetValueKind(registryLocation.Hive, registryLocation.View, registryLocation.Key, name);
        }

        /// <summary>
        /// Reads a DWord registry value.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value of the registry value when the value exists, otherwise the default value.</returns>
        public static int GetDWord(RegistryLocation registryLocation, string valueName, int defaultValue)
        {
            return GetDWord(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Reads a DWord registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value of the registry value when the value exists, otherwise the default value.</returns>
        public static int GetDWord(RegistryHive hive, string key, string name, int defaultValue)
        {
            return GetDWord(hive, RegistryView.Default, key, name, defaultValue);
        }

        /// <summary>
        /// Reads a DWord registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value of the registry value when the value exists, otherwise the default value.</returns>
        public static int GetDWord(RegistryHive hive, RegistryView view, string key, string name, int defaultValue)
        {
            int returnValue = defaultValue;

            try
            {
                // If the stored value is not an int, such as a QWORD read back as a long or a
                // string, the cast throws. The exception is reported and defaultValue is returned.
                returnValue = (int)GetObject(hive, view, key, name, defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads a registry string.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The registry string when the value exists, otherwise the default value.</returns>
        public static string GetString(RegistryLocation registryLocation, string valueName, string defaultValue)
        {
            return GetString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Reads a registry string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The registry string when the value exists, otherwise the default value.</returns>
        public static string GetString(RegistryHive hive, string key, string name, string defaultValue)
        {
            return GetString(hive, RegistryView.Default, key, name, defaultValue);
        }

        /// <summary>
        /// Reads a registry string.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The registry string when the value exists, otherwise the default value.</returns>
        public static string GetString(RegistryHive hive, RegistryView view, string key, string name, string defaultValue)
        {
            string returnValue = defaultValue;

            try
            {
                // A non-string value, such as a DWORD or a multistring, fails the cast, and
                // defaultValue is returned instead.
                returnValue = (string)GetObject(hive, view, key, name, defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads a registry multistring.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The multistring when the value exists, otherwise the default value.</returns>
        public static string[] GetMultiString(RegistryLocation registryLocation, string valueName, string[] defaultValue)
        {
            return GetMultiString(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Reads a registry multistring.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The multistring when the value exists, otherwise the default value.</returns>
        public static string[] GetMultiString(RegistryHive hive, string key, string name, string[] defaultValue)
        {
            return GetMultiString(hive, RegistryView.Default, key, name, defaultValue);
        }

        /// <summary>
        /// Reads a registry multistring.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The multistring when the value exists, otherwise the default value.</returns>
        public static string[] GetMultiString(RegistryHive hive, RegistryView view, string key, string name, string[] defaultValue)
        {
            string[] returnValue = defaultValue;

            try
            {
                // Only REG_MULTI_SZ values read back as string[]; any other kind fails the cast,
                // and defaultValue is returned.
                returnValue = (string[])GetObject(hive, view, key, name, defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Reads a registry binary data.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The binary data when the value exists, otherwise the default value.</returns>
        public static byte[] GetBinary(RegistryLocation registryLocation, string valueName, byte[] defaultValue)
        {
            return GetBinary(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Reads a registry binary data.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The binary data when the value exists, otherwise the default value.</returns>
        public static byte[] GetBinary(RegistryHive hive, string key, string name, byte[] defaultValue)
        {
            return GetBinary(hive, RegistryView.Default, key, name, defaultValue);
        }

        /// <summary>
        /// Reads a registry binary data.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The binary data when the value exists, otherwise the default value.</returns>
        public static byte[] GetBinary(RegistryHive hive, RegistryView view, string key, string name, byte[] defaultValue)
        {
            byte[] returnValue = defaultValue;

            try
            {
                // Only REG_BINARY values read back as byte[]; any other kind fails the cast, and
                // defaultValue is returned.
                returnValue = (byte[])GetObject(hive, view, key, name, defaultValue);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        #endregion

        #region KeyExists / ValueExists

        /// <summary>
        /// Determines whether the specified registry value exists.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The name of the registry value.</param>
        /// <returns><c>true</c>, when the registry value exists, otherwise <c>false</c></returns>
        public static bool ValueExists(RegistryLocation registryLocation, string valueName)
        {
            return ValueExists(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName);
        }

        /// <summary>
        /// Determines whether the specified registry value exists.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="value">The name of the registry value.</param>
        /// <returns>
        ///   <c>true</c> if the specified registry value exists; otherwise, <c>false</c>.
        /// </returns>
        public static bool ValueExists(RegistryHive hive, string key, string value)
        {
            return ValueExists(hive, RegistryView.Default, key, value);
        }

        /// <summary>
        /// Determines whether the specified registry value exists.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="value">The name of the registry value.</param>
        /// <returns>True, if value exists, otherwise false.</returns>
        public static bool ValueExists(RegistryHive hive, RegistryView view, string key, string value)
        {
            // Initialize the registry key with null
            RegistryKey registryKey = null;
            bool returnValue = false;

            try
            {
                // The key is opened read-only and is never created, so checking for a value leaves
                // the registry unchanged.
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    // GetValue returns null only when the value is missing. A value that exists
                    // but is empty still counts as existing.
                    if (registryKey.GetValue(value) != null)
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Close the key
                if (registryKey != null)
                {
                    // The handle opened by OpenRegKey is owned by this method and is closed here
                    // on every path.
                    registryKey.Close();
                    registryKey = null;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Determines whether the specified key exists.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <returns><c>true</c>, when the registry key exists, otherwise <c>false</c></returns>
        public static bool KeyExists(RegistryHive hive, string key)
        {
            return KeyExists(hive, RegistryView.Default, key);
        }

        /// <summary>
        /// Determines whether the specified key exists.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <returns><c>true</c>, when the registry key exists, otherwise <c>false</c></returns>
        public static bool KeyExists(RegistryHive hive, RegistryView view, string key)
        {
            // Initialize the registry key with null
            RegistryKey registryKey = null;
            bool returnValue = false;

            try
            {
                // Success of the read-only open is the only test, so a key that exists but cannot
                // be read reports false.
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Close the key, when it is not null
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }
            }

            return returnValue;
        }

        #endregion

        #region CreateKey

        /// <summary>
        /// Create Subkey
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>        
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool CreateKey(RegistryHive hive, string key, bool createVolatile = false)
        {
            return CreateKey(hive, RegistryView.Default, key, createVolatile);
        }

        /// <summary>
        /// CreateSubkey
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        public static bool CreateKey(RegistryHive hive, RegistryView view, string key, bool createVolatile = false)
        {
            bool returnValue = false;
            RegistryKey registryKey = null;

            try
            {
                // Only when create-if-missing is set does createVolatile take effect. An existing
                // key keeps its original volatility.
                if (OpenRegKey(hive, view, key, true, out registryKey, createVolatile))
                {
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // The created or opened handle is closed here, so this method only leaves the key
                // in place and never returns a handle.
                if (registryKey != null)
                {
                    registryKey.Close();
                    registryKey = null;
                }
            }

            return returnValue;
        }

        #endregion

        #region DeleteKey

        /// <summary>
        /// Deletes a registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>True, if deleting was successful, otherwise false.</returns>
        public static bool DeleteKey(RegistryHive hive, string key)
        {
            return DeleteKey(hive, RegistryView.Default, key);
        }
        /// <summary>
        /// This overload deletes the key, and its whole subtree, at the location's hive, view and
        /// key.
        /// </summary>
        public static bool DeleteKey(RegistryLocation registryLocation)
        {
            return DeleteKey(registryLocation.Hive, registryLocation.View, registryLocation.Key);
        }

        /// <summary>
        /// Deletes a registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <returns>True, if deleting was successful, otherwise false.</returns>
        public static bool DeleteKey(RegistryHive hive, RegistryView view, string key)
        {
            bool result = false;

            try
            {
                // If the base key cannot be opened, this is null, the next call throws, and the
                // catch below turns it into false.
                RegistryKey registryKey = GetHiveRegKey(hive, view);
                // With throwOnMissingSubKey set to false, a key that is already missing counts as
                // success, so repeated deletes return true. The whole subtree is removed, not just
                // the named key.
                registryKey.DeleteSubKeyTree(key, false);
                result = true;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        #endregion

        #region DeleteValue

        /// <summary>
        /// Deletes a specific registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>True, if the value could be deleted, otherwise false.</returns>
        public static bool DeleteValue(RegistryHive hive, string key, string name)
        {
            return DeleteValue(hive, RegistryView.Default, key, name);
        }

        /// <summary>
        /// Deletes a specific registry value.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>True, if the value could be deleted, otherwise false.</returns>
        public static bool DeleteValue(RegistryLocation registryLocation, string name)
        {
            return DeleteValue(registryLocation.Hive, registryLocation.View, registryLocation.Key, name);
        }

        /// <summary>
        /// Deletes a specific registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <returns>True, if the value could be deleted, otherwise false.</returns>
        public static bool DeleteValue(RegistryHive hive, RegistryView view, string key, string name)
        {
            bool returnValue = false;

            try
            {
                // A missing value is treated as already deleted and reports success, so this
                // method can be called repeatedly.
                if (ValueExists(hive, view, key, name))
                {
                    RegistryKey registryKey;
                    // The key is opened with write access but is not created, because deleting a
                    // value must not bring its key into existence.
                    if (OpenRegKey(hive, view, key, false, true, out registryKey))
                    {
                        registryKey.DeleteValue(name);
                        returnValue = true;
                    }
                }
                else
                {
                    // True is returned for a missing value as well as for a removed one.
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }
        #endregion

        #region "core methods"

        /// <summary>
        /// Gets the object of the first key which is not null. The keys are ordered by <paramref name="registryLocations"/>.
        /// </summary>
        /// <param name="registryLocations">The registry locations.</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="defaultValue">The default value is returned, when there is no registry value.</param>
        /// <returns>The object or <paramref name="defaultValue"/>, if nothing is found.</returns>
        public static object GetObject(IEnumerable<RegistryLocation> registryLocations, string valueName, object defaultValue)
        {
            // Locations are tried in the order given, and the first one that holds the value wins.
            // Reordering the sequence changes which value is returned. An empty sequence returns
            // defaultValue.
            foreach (var registryLocation in registryLocations)
            {
                // The existence check and the read open the key separately. If the value
                // disappears between them, the read returns defaultValue.
                if (ValueExists(registryLocation, valueName))
                {
                    return GetObject(registryLocation, valueName, defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Reads a registry value.
        /// </summary>
        /// <param name="registryLocation">The registry location.</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The registry value</returns>
        public static object GetObject(RegistryLocation registryLocation, string valueName, object defaultValue)
        {
            return GetObject(registryLocation.Hive, registryLocation.View, registryLocation.Key, valueName, defaultValue);
        }

        /// <summary>
        /// Reads a registry value.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The value which is returned if the registry value don't exists.</param>
        /// <returns>The registry value</returns>
        public static object GetObject(RegistryHive hive, string key, string name, object defaultValue)
        {
            // RegistryValueOptions.None means REG_EXPAND_SZ values come back with environment
            // variables already expanded.
            return GetObject(hive, RegistryView.Default, key, name, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="options">The options.</param>
        /// <returns>
        /// The registry value
        /// </returns>
        public static object GetObject(RegistryHive hive, string key, string name, object defaultValue, RegistryValueOptions options)
        {
            return GetObject(hive, RegistryView.Default, key, name, defaultValue, options);
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The value which is returned if the registry value don't exists.</param>
        /// <returns>The registry value</returns>
        public static object GetObject(RegistryHive hive, RegistryView view, string key, string name, object defaultValue)
        {
            return GetObject(hive, view, key, name, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="defaultValue">The value which is returned if the registry value don't exists.</param>
        /// <param name="options">The options.</param>
        /// <returns>The registry value</returns>
        public static object GetObject(RegistryHive hive, RegistryView view, string key, string name, object defaultValue, RegistryValueOptions options)
        {
            // Initialize the registry key with null
            RegistryKey registryKey = null;
            object returnValue = defaultValue;

            try
            {
                if (OpenRegKey(hive, view, key, false, out registryKey))
                {
                    // GetValue itself returns defaultValue when the value is missing. The null
                    // check also keeps defaultValue if the read yields null.
                    object value = registryKey.GetValue(name, defaultValue, options);
                    if (value != null)
                    {
                        returnValue = value;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Close the key, when it is not null
                if (registryKey != null)
                {
                    // The key opened for this read is closed on every path, including after an
                    // exception.
                    registryKey.Close();
                    registryKey = null;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the registry object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting the value was successful, otherwise false.</returns>
        public static bool SetRegistryObject(RegistryHive hive, string key, string name, object value, bool createVolatile = false)
        {
            // RegistryValueKind.Unknown lets SetValue infer the kind from the .NET type. For
            // example, int becomes DWord, string becomes String, string[] becomes MultiString,
            // byte[] becomes Binary, and other types are stored as their string form.
            return SetRegistryObject(hive, RegistryView.Default, key, name, value, RegistryValueKind.Unknown, createVolatile);
        }

        /// <summary>
        /// Sets the registry object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting the value was successful, otherwise false.</returns>
        public static bool SetRegistryObject(RegistryHive hive, RegistryView view, string key, string name, object value, bool createVolatile = false)
        {
            return SetRegistryObject(hive, view, key, name, value, RegistryValueKind.Unknown, createVolatile);
        }

        /// <summary>
        /// Sets the registry object.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="name">The name of the registry value.</param>
        /// <param name="value">The value of the registry value.</param>
        /// <param name="valueType">Value type of the registry value.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if setting was successful, otherwise false.</returns>
        private static bool SetRegistryObject(RegistryHive hive, RegistryView view, string key, string name, object value, RegistryValueKind valueType, bool createVolatile)
        {
            // Initialize the registry key with null
            RegistryKey registryKey = null;
            bool returnValue = false;

            try
            {
                // The key is created if it is missing, so a set never fails just because the path
                // does not exist yet; createVolatile decides whether a created key is volatile.
                if (OpenRegKey(hive, view, key, true, out registryKey, createVolatile))
                {
                    // SetValue replaces any existing value of the same name, including one of a
                    // different kind.
                    registryKey.SetValue(name, value, valueType);
                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Opens the registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="createIfNotExists">if set to <c>true</c>, creates the registry key, if it doesn't exist.</param>
        /// <param name="registryKey">The registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if the key could be opened, otherwise false.</returns>
        private static bool OpenRegKey(RegistryHive hive, RegistryView view, string key, bool createIfNotExists, out RegistryKey registryKey, bool createVolatile = false)
        {
            // This overload passes allowWrite as false. Writable handles therefore come only from
            // the create path or from the overload that takes allowWrite.
            return OpenRegKey(hive, view, key, createIfNotExists, false, out registryKey, createVolatile);
        }

        /// <summary>
        /// Opens the registry key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <param name="key">The registry key.</param>
        /// <param name="createIfNotExists">if set to <c>true</c>, creates the registry key, if it doesn't exist.</param>
        /// <param name="allowWrite">if set to <c>true</c>, allows to write.</param>
        /// <param name="registryKey">The registry key.</param>
        /// <param name="createVolatile">if set to <c>true</c>, creates a volatile registry key</param>
        /// <returns>True, if the key could be opened, otherwise false.</returns>
        private static bool OpenRegKey(RegistryHive hive, RegistryView view, string key, bool createIfNotExists, bool allowWrite, out RegistryKey registryKey, bool createVolatile = false)
        {
            bool returnValue = false;
            RegistryKey baseKey = null;
            registryKey = null;

            try
            {
                // Get the base reg key for the hive
                baseKey = GetHiveRegKey(hive, view);
                if (baseKey != null)
                {
                    if (createIfNotExists)
                    {
                        // CreateSubKey opens the key if it exists or creates it together with any
                        // missing parents, and the returned handle is writable. A volatile key is
                        // lost when the system restarts. Windows does not allow a non-volatile key
                        // to be created under a volatile one.
                        registryKey = baseKey.CreateSubKey(key, RegistryKeyPermissionCheck.Default, createVolatile ? RegistryOptions.Volatile : RegistryOptions.None);
                    }
                    else
                    {
                        // OpenSubKey returns null for a missing key, which makes this method
                        // return false without an exception.
                        registryKey = baseKey.OpenSubKey(key, allowWrite);
                    }

                    // A non-null handle is the only success signal. On success the caller owns the
                    // handle and is responsible for closing it.
                    if (registryKey != null)
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Access-denied and similar errors are reported here and surface to the caller
                // only as false.
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Close the baseKey, when it is not null
                if (baseKey != null)
                {
                    // Closing the base key does not close the subkey handle already returned from
                    // it, so the out key stays usable after this.
                    baseKey.Close();
                }
            }

            return returnValue;
        }


        /// <summary>
        /// Gets the hive reg key.
        /// </summary>
        /// <param name="hive">The registry hive.</param>
        /// <param name="view">The registry view for the x64 (.Net4.0 only) platform.</param>
        /// <returns>The registry key</returns>
        private static RegistryKey GetHiveRegKey(RegistryHive hive, RegistryView view)
        {
            RegistryKey baseKey = null;

            try
            {
                // With RegistryView.Default, a 32-bit process on 64-bit Windows sees the 32-bit
                // view, so the same key name can reach different data depending on process
                // bitness.
                baseKey = RegistryKey.OpenBaseKey(hive, view);
            }
            catch (Exception e)
            {
                // Failures are reported here, and null is returned instead of throwing. Callers
                // must check for null before using the key.
                ExceptionHandler.HandleException(e);
            }

            return baseKey;
        }

        #endregion
    }
}
