/*
 * Wraps a subject as a graph vertex with a list of dependency nodes, a settable Visited flag and a
 * Root link.
 */
using System.Collections.Generic;

namespace GalvoMex.Collections
{
	public class Node<T>
	{
		public Node(T subject)
		{
			Subject = subject;
			Dependencies = new List<Node<T>>();
		}

		public T Subject { get; private set; }
		public bool Visited { get; set; }
		public List<Node<T>> Dependencies { get; private set; }
		public Node<T> Root { get; set; }
	}
}
