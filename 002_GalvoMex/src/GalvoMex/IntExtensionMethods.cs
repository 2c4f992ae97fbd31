/*
 * Converts an int to enum type T, returning default(T) when the conversion throws.
 */
using System;

namespace GalvoMex {
	
	internal static class IntExtensionMethods {
		
		public static T ToAnEnum<T>(this int original) where T : struct {
			T result = default(T);
			try {
				result = (T)Enum.ToObject(typeof(T), original);
			}
			catch {
			}
			return result;
		}
	}
}
