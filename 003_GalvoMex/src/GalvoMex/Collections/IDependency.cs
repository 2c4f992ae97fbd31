/*
 * Contract for items that expose their dependencies and give a boolean test against another item.
 */
using System.Collections.Generic;

namespace GalvoMex.Collections
{
	public interface IDependency<T>
	{
		IEnumerable<T> Dependencies { get; }
		bool IdentifiesDependency(T other);
	}
}
