/*
 * Keeps a node's child list and each child's Parent in step: Add and Remove here set Parent, and
 * the Parent setter calls back into this list.
 */
using System.Collections.Generic;

namespace GalvoMex.Collections
{
	public class ComplexTreeNodeList<T> : List<ComplexTreeNode<T>> where T:class
	{
		internal ComplexTreeNodeList(ComplexTreeNode<T> parent)
		{
			this.Parent = parent;
		}
		public ComplexTreeNode<T> Parent { get; internal set; }
		public new ComplexTreeNode<T> Add(ComplexTreeNode<T> node)
		{
			base.Add(node);
			// The Parent setter finds the node already listed here, so it is not added twice.
			node.Parent = this.Parent;
			return node;
		}
		public new void Remove(ComplexTreeNode<T> node)
		{
			if (node == null)
				return;
			if (!base.Contains(node))
				return;
			base.Remove(node);
			node.Parent = null;
		}
		public new void Clear()
		{
			// Each Remove also clears that node's Parent, which the base Clear would not do.
			for (; this.Count > 0; this.Remove(this[0])) ;
		}
		public override string ToString()
		{
			return $"{this.Count} nodes";
		}
	}
}
