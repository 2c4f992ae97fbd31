/*
 * Adds Guid helpers: validity is judged against a settable InvalidGuid, which starts as
 * Guid.Empty, and both string forms build on the upper-case braced format.
 */
using System;

namespace GalvoMex
{
  public static class GuidExtensionMethods
  {
    static GuidExtensionMethods()
    {
      InvalidGuid = Guid.Empty;
    }

    public static Guid InvalidGuid { get; set; }

    public static bool IsValid(this Guid guid)
    {
      return (guid != InvalidGuid);
    }

    public static string ToELROVANString(this Guid guid)
    {
      return guid.ToString("B").ToUpper();
    }

    public static string ToELROVANLicenseCode(this Guid siteID)
    {
      // Removing braces and hyphens leaves 32 hex digits, which are cut into eight groups of four,
      // so 1A2B3C4D... becomes 1A2B-3C4D-....
      string siteIDStripped = siteID.ToELROVANString().Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty).ToUpper();
      string outcome = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}",
        siteIDStripped.Substring(0, 4),
        siteIDStripped.Substring(4, 4),
        siteIDStripped.Substring(8, 4),
        siteIDStripped.Substring(12, 4),
        siteIDStripped.Substring(16, 4),
        siteIDStripped.Substring(20, 4),
        siteIDStripped.Substring(24, 4),
        siteIDStripped.Substring(28, 4));
      return outcome;
    }
  }
}
