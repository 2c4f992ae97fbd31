namespace VelviTro.WMSync
{
	public static class Constants
	{
		public const string REGISTRYKEY_SOFTWARE_ELROVAN = @"Software\ELROVAN";
		public const string REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS = @"Software\ELROVAN\LoggingOptions";
		public const string REGISTRYKEY_SOFTWARE_ELROVAN_PRODUCTWM = @"Software\VelviTro";
	}
}
