namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// Specifies whether a pass through should be performed locally or globally
	/// </summary>
	public enum LocalGlobal
	{
		/// <summary>
		/// Pass through acts locally
		/// </summary>
		Local,
		/// <summary>
		/// Pass through acts globally
		/// </summary>
		Global
	}
}
