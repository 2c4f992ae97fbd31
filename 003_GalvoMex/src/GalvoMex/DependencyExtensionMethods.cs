using GalvoMex.Collections;
using System.Collections.Generic;

namespace GalvoMex
{
	public static class DependencyExtensionMethods
	{
		/// <summary>Sorts the collection from the "least dependent" items (items that no other item depends on) to the "most dependant" items (items that depends on other items).
		///	The first item in the collection will be the "least dependent" item and the last item in the collection will be the "most dependant" item.
		///	</summary>
		/// <param name="reverse">If reverse is true, the sorting is in reverse order, i.e. the first item in the collection is the "most dependent item" 
		///	and the last item in the collection is the "least dependent" item.
		///	</param>
		/// <param name="throwOnError">If throwOnError is true, this will throw a CircularDependencyException if a circular dependency (A depends on B that depends on A) is found. Otherwise, just stop sorting.</param>
		/// <returns>The sorted collection.</returns>
		public static List<IDependency<T>> SortTopologically<T>(this List<IDependency<T>> subjects, bool reverse = false, bool throwOnError = false)
		{
			// With the defaults, the least dependent item comes first and a circular dependency
			// stops the sort instead of throwing.
			return TopologicalSorter.Sort(subjects, reverse, throwOnError);
		}
		/// <summary>
		/// Takes the same reverse and throwOnError flags as SortTopologically, but works on a list
		/// of Node&lt;T&gt; rather than IDependency&lt;T&gt;.
		/// </summary>
		public static List<Node<T>> SortNodesTopologically<T>(this List<Node<T>> nodes, bool reverse = false, bool throwOnError = false)
		{
			return TopologicalSorter.SortNodes(nodes, reverse, throwOnError);
		}
	}
}
