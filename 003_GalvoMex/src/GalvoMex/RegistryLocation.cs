/*
 * Describes one registry key as hive, view and key path, built either by splitting a full path
 * string through RegistryOperations or from given parts. FullPath and UniqueID are recomputed from
 * these on each read.
 */
using Microsoft.Win32;

namespace GalvoMex
{
	public class RegistryLocation
	{
		#region cStuff
		public RegistryLocation(string fullpath) : this(fullpath, RegistryView.Default) { }
		public RegistryLocation(string fullpath, RegistryView view)
		{
			RegistryHive hive;
			string key;
			if (RegistryOperations.SplitFullRegKey(fullpath, out hive, out key))
			{
				Hive = hive;
				Key = key;
			}
			else
			{
				// A path that cannot be split leaves hive 0 and an empty key, so IsValid returns
				// false instead of the constructor throwing.
				Hive = 0;
				Key = string.Empty;
			}
			View = view;
		}
		public RegistryLocation(RegistryHive hive, string keypath) : this(hive, RegistryView.Default, keypath) { }
		public RegistryLocation(RegistryHive hive, RegistryView view, string key)
		{
			Hive = hive;
			View = view;
			Key = key;
		}
		/// <summary>
		/// Keeps the hive and view of an existing location and swaps in another key path.
		/// </summary>
		public RegistryLocation(RegistryLocation registryLocation, string key) : this(registryLocation.Hive, registryLocation.View, key) { }
		#endregion

		public string FullPath
		{
			get { return RegistryOperations.ConstructFullRegKey(Hive, Key); }
		}
		public string UniqueID
		{
			get { return ConstructUniqueID(this); }
		}
		public static string ConstructUniqueID(RegistryLocation item)
		{
			// View is passed into the ID, while FullPath is built from hive and key only.
			return RegistryOperations.ConstructUniqueID(item.Hive, item.View, item.Key);
		}

		public bool IsValid
		{
			get
			{
				return (Key != string.Empty && Hive != 0);
			}
		}

		public RegistryHive Hive { get; private set; }
		public RegistryView View { get; private set; }
		public string Key { get; private set; }
	}
}
