/*
 * Registry key path constants for the ELROVAN key and its WMSYNC subkey.
 */
namespace VelviTro.WMSync
{
    public class SystemWideConstants
    {
        public const string REGISTRYKEY_SOFTWARE_ELROVAN = "Software\\ELROVAN";
        public const string REGISTRYKEY_SOFTWARE_ELROVAN_WMSYNC = "Software\\ELROVAN\\WMSYNC";
    }
}
