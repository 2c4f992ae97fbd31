namespace GalvoMex
{
	/// <summary>
	/// Trace categories that library types associate with themselves (ELROVANDiagnostics.AddCategoryAssociation).
	/// </summary>
	public static class DiagnosticCategories
	{
		public const string Utilities = "Utilities";
	}

	public static class DevRegions
	{
		public const string Initialization = "Initialization";
	}
}
