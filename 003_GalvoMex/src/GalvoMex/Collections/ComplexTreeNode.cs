using System;

namespace GalvoMex.Collections
{
	public class ComplexTreeNode<TSubject> where TSubject:class
	{
		private ComplexTreeNode<TSubject> _parent;
		public ComplexTreeNode(TSubject subject)
		{
			this.Subject = subject;
			this.Parent = null;
			// Owned by this node, so Add and Remove on it keep each child's Parent in step.
			this.Children = new ComplexTreeNodeList<TSubject>(this);
		}
		public TSubject Subject { get; private set; }
		public ComplexTreeNode<TSubject> Parent
		{
			get { return this._parent; }
			set
			{
				// Do nothing if the node is already the parent - cannot really expect to add the node a 2nd time, could have some weird behaviour.
				if (value == this._parent)
					return;

				// Remove the node from its current list if it's already added to the list.
				if (this._parent != null)
					this._parent.Children.Remove(this);

				// If the actual node to be added is another node in the hierarchy, it will have the new node in its children list.
				if (value != null && !value.Children.Contains(this))
					value.Children.Add(this);

				// Set last; the Remove and Add above re-enter this setter, and the equality check
				// at its top stops that recursion.
				this._parent = value;
			}
		}
		public ComplexTreeNode<TSubject> Root
		{
			get
			{
				var node = this;
				while (node.Parent != null)
					node = node.Parent;
				return node;
			}
		}
		public virtual ComplexTreeNodeList<TSubject> Children { get; private set; }
		/// <summary>
		/// A root has depth 0; a root's grandchild has depth 2.
		/// </summary>
		public int Depth
		{
			get
			{
				ComplexTreeNode<TSubject> item = this;
				int depth = 0;
				while (true)
				{
					ComplexTreeNode<TSubject> parent = item.Parent;
					if (parent == null)
					{
						break;
					}
					item = parent;
					++depth;
				}
				return depth;
			}
		}
		public override string ToString()
		{
			var str = "Depth " + this.Depth + ", Children " + this.Children.Count;
			if (this == this.Root)
				str += ", root";
			return str;
		}
	}
}
