using System;
using Microsoft.Win32;

namespace GalvoMex {
  /// <summary>
  /// Provides access to registry functions.
  /// </summary>
  internal static class RegistryOperations {
    /// <summary>
    /// TryParse method for the Microsoft.Win32.RegistryHive type. This method is unfortunately not included
    /// in the .Net Framework. See http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=402698
    /// </summary>
    public static bool TryParseHive(string hive, out RegistryHive registryHive) {
      // Only LocalMachine and CurrentUser are recognised. Any other text, including null, returns
      // false and leaves registryHive at its default, so callers must check the result before
      // using it.
      var result = false;
      registryHive = default(RegistryHive);
      switch (hive) {
        case Elrovan.Io.Registry.Hkey.LocalMachine:
          registryHive = RegistryHive.LocalMachine;
          result = true;
          break;

        case Elrovan.Io.Registry.Hkey.CurrentUser:
          registryHive = RegistryHive.CurrentUser;
          result = true;
          break;
      }

      return result;
    }

    /// <summary>
    /// Converts a registry hive to a string representation
    /// </summary>
    public static string HiveToString(RegistryHive registryHive) {
      switch (registryHive) {
        case RegistryHive.CurrentUser:
          return Elrovan.Io.Registry.Hkey.CurrentUser;

        case RegistryHive.LocalMachine:
          return Elrovan.Io.Registry.Hkey.LocalMachine;

        // Every hive other than CurrentUser maps to the LocalMachine text. A ClassesRoot or Users
        // hive therefore does not survive a round trip through TryParseHive.
        default:
          return Elrovan.Io.Registry.Hkey.LocalMachine;
      }
    }

    /// <summary>
    /// Writes a custom string value into the specified key in a hive. If key or value
    /// do not exist, they will be created first.
    /// </summary>
    public static bool SetString(RegistryHive hive, string key, string name, string value) {
      var result = false;

      try {
        result = SetRegistryObject(hive, key, name, value, RegistryValueKind.String);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Writes a custom DWORD value into the specified key in a hive. If key or value
    /// do not exist, they will be created first.
    /// </summary>
    public static bool SetDWord(RegistryHive hive, string key, string name, int value) {
      var result = false;

      try {
        result = SetRegistryObject(hive, key, name, value, RegistryValueKind.DWord);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Writes a custom expand string value into the specified key in a hive. If key or value
    /// do not exist, they will be created first.
    /// </summary>
    public static bool SetExpandString(RegistryHive hive, string key, string name, string value) {
      var result = false;

      try {
        result = SetRegistryObject(hive, key, name, value, RegistryValueKind.ExpandString);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Writes a custom multi-string value into the specified key in a hive. If key or value
    /// do not exist, they will be created first.
    /// </summary>
    public static bool SetMultiString(RegistryHive hive, string key, string name, string[] value) {
      var result = false;

      try {
        result = SetRegistryObject(hive, key, name, value, RegistryValueKind.MultiString);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Writes a custom binary value into the specified key in a hive. If key or value
    /// do not exist, they will be created first.
    /// </summary>
    public static bool SetBinary(RegistryHive hive, string key, string name, byte[] value) {
      var result = false;

      try {
        result = SetRegistryObject(hive, key, name, value, RegistryValueKind.Binary);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Gets a registry value in the default view (32-bit automatically from 32-bit process, and 64-bit from 64-bit process).
    /// If the key or value do not exist, the default value is returned.
    /// </summary>
    public static int GetDWord(RegistryHive hive, string key, string name, int defaultValue) {
      var result = defaultValue;

      try {
        // If the stored value is not a DWORD, the cast throws. That exception is logged and
        // defaultValue is returned, so a wrong value kind cannot be told apart from a missing
        // value.
        result = (int) GetRegistryObject(hive, key, name, defaultValue);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Gets a registry value in the default view (32-bit automatically from 32-bit process, and 64-bit from 64-bit process).
    /// If the key or value do not exist, the default value is returned.
    /// </summary>
    public static string GetString(RegistryHive hive, string key, string name, string defaultValue) {
      var result = defaultValue;

      try {
        // A value of another kind makes the cast fail and the default is returned. A null
        // defaultValue stays null when the value is missing.
        result = (string) GetRegistryObject(hive, key, name, defaultValue);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Gets a registry value in the default view (32-bit automatically from 32-bit process, and 64-bit from 64-bit process).
    /// If the key or value do not exist, the default value is returned.
    /// </summary>
    public static byte[] GetBinary(RegistryHive hive, string key, string name, byte[] defaultValue) {
      var result = defaultValue;

      try {
        result = (byte[]) GetRegistryObject(hive, key, name, defaultValue);
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Checks if a certain value exists in a certain key. If the key or the value do not exist,
    /// false is returned.
    /// </summary>
    public static bool ValueExists(RegistryHive hive, string key, string value) {
      var result = false;
      RegistryKey registryKey = null;

      try {
        // A key that cannot be opened counts the same as a missing value and yields false.
        if (OpenRegKey(hive, key, false, out registryKey)) {
          if (registryKey.GetValue(value) != null)
            result = true;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
      finally {
        // Closing in finally releases the key handle even when GetValue throws.
        if (registryKey != null) {
          registryKey.SafeClose();
          registryKey = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Checks if a certain key exists. If it does not exist, false is returned.
    /// </summary>
    public static bool KeyExists(RegistryHive hive, string key) {
      var result = false;
      RegistryKey registryKey = null;

      try {
        // The key is opened read-only and never created, so checking for it has no side effect.
        if (OpenRegKey(hive, key, false, out registryKey))
          result = true;
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
      finally {
        if (registryKey != null) {
          registryKey.SafeClose();
          registryKey = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Creates the key if it does not exist. If the key could not be opened or created, false is returned.
    /// </summary>
    public static bool CreateKey(RegistryHive hive, string key) {
      var result = false;
      RegistryKey registryKey = null;

      try {
        // This returns true whether the key already existed or was just created.
        if (OpenRegKey(hive, key, true, out registryKey))
          result = true;
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
      finally {
        if (registryKey != null) {
          registryKey.SafeClose();
          registryKey = null;
        }
      }

      return result;
    }

    /// <summary>
    /// Deletes a named value in a certain key. If the value does not exist, true is returned.
    /// If the key could not be opened for writing, false is returned.
    /// </summary>
    public static bool DeleteValue(RegistryHive hive, string key, string name) {
      RegistryKey registryKey = default(RegistryKey);
      var result = false;

      try {
        // Checking first lets a missing value count as success. RegistryKey.DeleteValue(string)
        // throws when the value is absent, so if the value vanishes between the check and the
        // delete, the exception is logged and false is returned.
        if (ValueExists(hive, key, name)) {
          // Opening for writing is required before DeleteValue. createIfNotExists is false, so a
          // missing key is never created here.
          if (OpenRegKey(hive, key, false, true, out registryKey)) {
            registryKey.DeleteValue(name);
            result = true;
          }
        }
        else {
          result = true;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    /// <summary>
    /// Gets the a specified value for a specified key in a certain hive's view
    /// </summary>
    public static object GetRegistryObject(RegistryHive hive, string key, string name, object defaultValue) {
      RegistryKey registryKey = null;
      var result = defaultValue;

      try {
        if (OpenRegKey(hive, key, false, out registryKey)) {
          // GetValue falls back to defaultValue when the value name is absent. A missing or
          // unreadable key leaves result at defaultValue as well.
          var value = registryKey.GetValue(name, defaultValue);
          // A null value, possible only when defaultValue is null, keeps result at defaultValue.
          if (value != null)
            result = value;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
      finally {
        if (registryKey != null) {
          registryKey.SafeClose();
          registryKey = null;
        }
      }

      return result;
    }

    static bool SetRegistryObject(RegistryHive hive, string key, string name, object value, RegistryValueKind valueKind) {
      RegistryKey registryKey = null;
      var result = false;

      try {
        // createIfNotExists is true, so the whole key path is created before the value is written.
        // The method returns false only when the key cannot be opened or created, or when SetValue
        // throws.
        if (OpenRegKey(hive, key, true, out registryKey)) {
          registryKey.SetValue(name, value, valueKind);
          result = true;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }

    static bool OpenRegKey(RegistryHive hive, string key, bool createIfNotExists, out RegistryKey registryKey) {
      // This overload always opens read-only unless createIfNotExists is set. Use the
      // five-argument overload when an existing key must be written without creating it.
      return OpenRegKey(hive, key, createIfNotExists, false, out registryKey);
    }

    static bool OpenRegKey(RegistryHive hive, string key, bool createIfNotExists, bool allowWrite, out RegistryKey registryKey) {
      RegistryKey hiveRegKey = null;
      var result = false;
      registryKey = null;

      try {
        hiveRegKey = GetHiveRegKey(hive);
        if (hiveRegKey != null) {
          // CreateSubKey opens or creates the key for writing, so allowWrite is ignored on this
          // path. OpenSubKey returns null for a missing key, and that null becomes false.
          if (createIfNotExists) {
            registryKey = hiveRegKey.CreateSubKey(key);
          }
          else {
            registryKey = hiveRegKey.OpenSubKey(key, allowWrite);
          }

          if (registryKey != null) result = true;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }
      finally {
        // Only the hive root is closed here. The opened subkey is handed back to the caller, who
        // must close it.
        hiveRegKey.SafeClose();
      }

      return result;
    }

    /// <summary>
    /// CurrentConfig, PerformanceData and other hives fall through to null, so every operation on
    /// them fails and returns false or its default.
    /// </summary>
    static RegistryKey GetHiveRegKey(RegistryHive hive) {
      RegistryKey result = null;

      try {
        switch (hive) {
          case RegistryHive.ClassesRoot:
            result = Registry.ClassesRoot;
            break;

          case RegistryHive.CurrentUser:
            result = Registry.CurrentUser;
            break;

          case RegistryHive.LocalMachine:
            result = Registry.LocalMachine;
            break;

          case RegistryHive.Users:
            result = Registry.Users;
            break;
        }
      }
      catch (Exception ex) {
        ExceptionHandler.HandleException(ex);
      }

      return result;
    }
  }
}
