namespace GalvoMex
{
	/// <summary>
	/// How ReplaceCaseInsensitive compares: Text ignores case, Binary compares ordinally.
	/// </summary>
	public static class StringLike
	{
		public enum CompareMethod
		{
			Binary,
			Text
		}
	}
}
