namespace GalvoMex.Collections
{
	/// <summary>
	/// Key provider, used by some collections to implement key logic within a template
	/// rather than derivation
	/// </summary>
	public interface IRelationalKeyProvider<in TSubject, out TKey> where TSubject : class
	{
		/// <summary>
		/// Get the parent key value for a specified TSubject object instance
		/// </summary>
		TKey GetParentKeyValueFor(TSubject child);
		/// <summary>
		/// Get the key value for a specified object instance
		/// </summary>
		TKey GetKeyValueFor(TSubject item);
		/// <summary>
		/// Get the root ID for this provider
		/// </summary>
		TKey GetRootKey();
	}
}
