/*
 * Registry key paths and message strings shared by the sync code. Because these are public const
 * values, each referencing assembly holds its own copy from compile time, so a change takes effect
 * only once those assemblies are rebuilt.
 */
namespace VelviTro.WMSync
{
	public static class Constants
	{
		public const string REGISTRYKEY_SOFTWARE_ELROVAN = @"Software\ELROVAN";
		public const string REGISTRYKEY_SOFTWARE_ELROVAN_LOGGINGOPTIONS = @"Software\ELROVAN\LoggingOptions";
		public const string REGISTRYKEY_SOFTWARE_ELROVAN_PRODUCTWM = @"Software\VelviTro";

		// Element names and texts of the messages exchanged with the controlling host.
		public const string SYNC_GUIDS_ELEMENT = "SyncGuids";
		public const string SYNC_GUIDS_GUID_ELEMENT = "SyncGuid";
		public const string SYNC_GUID_ID_ELEMENT = "Id";
		public const string SYNC_STATUS_CODE_ELEMENT = "StatusCode";
		public const string GENERIC_ELROVAN_INFO_ELEMENT = "Info";
		public const string GENERIC_ELROVAN_OK_STATUS = "OK";
		public const string GENERIC_ELROVAN_FAILED_STATUS = "FAILED";
		public const string GENERIC_ELROVAN_PENDING_STATUS = "PENDING";
	}
}
