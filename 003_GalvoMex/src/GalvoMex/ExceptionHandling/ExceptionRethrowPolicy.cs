namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// Swallows is 0, so an unset field of this type means the context does not throw.
	/// </summary>
	public enum ExceptionRethrowPolicy
	{
		/// <summary>
		/// Implies the current context does not throw exceptions
		/// </summary>
		Swallows,
		/// <summary>
		/// Implies the current context does throw exceptions
		/// </summary>
		Spitz
	}
}
