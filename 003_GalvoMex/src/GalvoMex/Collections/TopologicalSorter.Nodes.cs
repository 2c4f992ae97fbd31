using System.Collections.Generic;

namespace GalvoMex.Collections
{
    public static partial class TopologicalSorter
    {
        /// <summary>
        /// Returns the nodes with each one placed after its dependencies (or before them, when reverse is set).
        /// </summary>
        public static List<Node<T>> SortNodes<T>(List<Node<T>> nodes, bool reverse = false, bool throwOnError = false)
        {
            foreach (var n in nodes)
            {
                n.Visited = false;
                n.Root = null;
            }

            var sorted = new List<Node<T>>(nodes.Count);
            foreach (var n in nodes)
            {
                Visit(n, sorted, n, throwOnError);
            }

            if (reverse)
            {
                sorted.Reverse();
            }
            return sorted;
        }
    }
}
