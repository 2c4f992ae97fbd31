namespace GalvoMex
{
	public abstract partial class ELROVANDiagnostics
	{
		/// <summary>
		/// Key under HKLM and HKCU whose DWORD value <see cref="ENABLE_LOGGING"/> = 1 switches logging on.
		/// </summary>
		public const string ADVANCED_DIAGNOSTICS_SUBKEY = CoreConstants.REGISTRY_CORE_BASE + "LoggingOptions";
		public const string ENABLE_LOGGING = "EnableLogging";
	}
}
