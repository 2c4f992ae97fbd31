using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvoMex.Collections
{
    /// <summary>
    /// Implements the Depth-First-Search algorithm for Topological Sorting
    /// https://en.wikipedia.org/wiki/Topological_sorting
    /// </summary>
    public static partial class TopologicalSorter
    {
        static TopologicalSorter()
        {
            ELROVANDiagnostics.AddCategoryAssociation(typeof(TopologicalSorter), DiagnosticCategories.Utilities);
        }

        /// <summary>
        /// Returns the subjects with each one placed after the dependencies it could be linked to.
        /// </summary>
        public static List<IDependency<T>> Sort<T>(IEnumerable<IDependency<T>> subjects, bool reverse = false, bool throwOnError = false)
        {
            var nodes = CreateNodes(subjects, throwOnError);

            var sortedNodes = SortNodes(nodes, reverse, throwOnError);

            var sortedSubjects = ExtractSubjects(sortedNodes);

            return sortedSubjects;
        }

        private static List<Node<IDependency<T>>> CreateNodes<T>(IEnumerable<IDependency<T>> subjects, bool throwOnError)
        {
            // First, create all the nodes
            var nodes = subjects.Select(s => new Node<IDependency<T>>(s)).ToList();

            // Then, add all the links, so we replace all the links to the actual nodes (kind of pointers)
            foreach (var n in nodes)
            {
                foreach (var dep in n.Subject.Dependencies)
                {
                    // When several subjects identify the same dependency, only the first in input
                    // order is linked. Each lookup scans all nodes.
                    var depNode = nodes.FirstOrDefault(ds => ds.Subject.IdentifiesDependency(dep));

                    // A missing dependency is traced and left out, so the subject is still sorted
                    // but without that ordering constraint, unless throwOnError is set.
                    if (depNode == null) // Caution, could happen when we don't have the dependent resource!
                    {
                        var errorMessage = string.Format("{0} dependency has not been found for {1}", dep, n);

                        ELROVANDiagnostics.TraceWarning(errorMessage + ". Continuing...");

                        if (throwOnError)
                        {
                            throw new InvalidOperationException(errorMessage + ". Cannot proceed.");
                        }
                    }
                    else
                    {
                        n.Dependencies.Add(depNode);
                    }
                }
            }

            return nodes;
        }

        public static List<T> ExtractSubjects<T>(List<Node<T>> nodes)
        {
            var sortedSubjects = nodes.Select(n => n.Subject).ToList();
            return sortedSubjects;
        }

        /// <summary>
        /// Depth-first walk that adds a node to list only after all its dependencies. Returns true
        /// for a node first reached now, one reached earlier under another root, or one already
        /// added, and false for one reached under this root and not yet added (a cycle).
        /// </summary>
        private static bool Visit<T>(Node<T> n, List<Node<T>> list, Node<T> root, bool throwOnError)
        {
            string message;
            if (n.Visited)
            {
                // A node already visited is never added again, so each subject appears once in the
                // output.
                return n.Root != root || list.Contains(n);
            }

            n.Visited = true;
            n.Root = root;

            foreach (var m in n.Dependencies)
            {
                bool d = Visit(m, list, root, throwOnError);

                // Only a false result from a dependency, at a node other than the root, leads to
                // the warning below.
                if (d || n == root)
                    continue;

                message = string.Format("Subject {0} has been visited but its dependency {1} has been added in a root", n.Subject, m.Subject);
                ELROVANDiagnostics.TraceWarning(message);

                if (throwOnError)
                    throw new InvalidOperationException(message);
            }

            // Adding after the recursion puts dependencies ahead of their dependents in the list.
            list.Add(n);
            return true;
        }
    }
}
