/*
 * Converts an int to enum T, returning the default when the conversion throws.
 */
using System;

namespace GalvoMex
{
  public static class IntExtensionMethods
  {
    public static T ToAnEnum<T>(this int original) where T : struct
    {
      return ToAnEnum(original, default(T));
    }

    public static T ToAnEnum<T>(this int original, T defaultValue) where T : struct
    {
      T outcome = defaultValue;

      try
      {
        // Undefined numbers are not rejected: 9 as DayOfWeek gives (DayOfWeek)9.
        outcome = (T) Enum.ToObject(typeof (T), original);
      }
      catch
      {
        // ignored
      }

      return outcome;
    }
  }
}
