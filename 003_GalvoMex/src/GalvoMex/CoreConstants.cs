namespace GalvoMex
{
	/// <summary>
	/// The base path ends in a backslash, so subkey names can be appended to it directly.
	/// </summary>
	internal static class CoreConstants
	{
		// Registry Base Path
		public const string REGISTRY_CORE_BASE = @"Software\ELROVAN\";
	}
}
