/*
 * Builds a tree of ComplexTreeNode objects from a keyed collection, using a key provider to read
 * each subject's own key and its parent's key. The public CreateTree seeds a root node under the
 * provider's root key, then visits every subject. The recursive private overload creates each node
 * once, builds a missing parent before attaching the child, and rejects links that would form a
 * cycle. Subjects left without a parent raise ParentlessSubjectFound, whose handler can ask for
 * them to go under the root.
 */
#region usings

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace GalvoMex.Collections
{
	#region TreeCreator<...>

	public class TreeCreator<TSubject, TSubjectKey>
		where TSubject : class
	{
		static TreeCreator()
		{
			// Runs once per closed generic type, so each TSubject/TSubjectKey combination is
			// registered separately.
			ELROVANDiagnostics.AddCategoryAssociation(typeof(TreeCreator<TSubject, TSubjectKey>), DevRegions.Initialization);
		}

		/// <summary>
		/// Raised for each subject left without a parent; the handler sets AddUnderRoot to true to
		/// hang it under the root instead of leaving it detached.
		/// </summary>
		public event EventHandler<ParentLessSubjectFoundEventArgs<TSubject>> ParentlessSubjectFound;

		public ComplexTreeNode<TSubject> CreateTree(IDictionary<TSubjectKey, TSubject> collection,
		                                            IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider)
		{
			Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList;

			// The key-to-node map is discarded here.
			return CreateTree(collection, keyProvider, out nodeList);
		}

		public ComplexTreeNode<TSubject> CreateTree(IDictionary<TSubjectKey, TSubject> collection,
		                                            IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider,
		                                            out Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> nodeList)
		{
			#region code

			ComplexTreeNode<TSubject> ret;
			// Holds every node built so far, keyed by subject key; finding a key here is how
			// repeat visits are recognised.
			nodeList = new Dictionary<TSubjectKey, ComplexTreeNode<TSubject>>();

			if(collection != null)
			{
				//load the root item and create a node level 0
				TSubject root;

				// If no subject has the root key, root stays null and the root node wraps null.
				collection.TryGetValue(keyProvider.GetRootKey(), out root);

				ret = new ComplexTreeNode<TSubject>(root);

				// Registered before the loop so children of the root key attach to it, and the
				// root subject itself, when met in the loop, returns this node.
				nodeList.Add(keyProvider.GetRootKey(), ret);

				foreach(TSubject dto in collection.Values)
				{
					CreateTree(nodeList, dto, keyProvider, collection);
				}
			}
			else
			{
				TSubject dto = default(TSubject);

				// A null collection gives a lone node wrapping the default value and an empty
				// nodeList.
				ret = new ComplexTreeNode<TSubject>(dto);
			}

			return ret;

			#endregion
		}

		private ComplexTreeNode<TSubject> CreateTree(Dictionary<TSubjectKey, ComplexTreeNode<TSubject>> workingList, TSubject baseObject,
		                                             IRelationalKeyProvider<TSubject, TSubjectKey> keyProvider,
		                                             IDictionary<TSubjectKey, TSubject> collection)
		{
			#region code

			TSubjectKey thisKey = keyProvider.GetKeyValueFor(baseObject);

			ComplexTreeNode<TSubject> node;

			//does this item exist already? if so return it
			if(workingList.TryGetValue(thisKey, out node))
			{
				return node;
			}

			//create the node
			node = new ComplexTreeNode<TSubject>(baseObject);
			// Added before looking up the parent so that meeting this key again while walking up a
			// chain returns this node instead of recursing forever.
			workingList.Add(thisKey, node);

			//find the parent and add it
			TSubjectKey parentKey = keyProvider.GetParentKeyValueFor(baseObject);
			ComplexTreeNode<TSubject> parent;

			if(!workingList.TryGetValue(parentKey, out parent))
			{
				TSubject parentSubject;

				if(collection.TryGetValue(parentKey, out parentSubject))
				{
					// Builds the parent on demand, so order doesn't matter: if child C is visited
					// before its parent P, P is created first and P's later visit returns it.
					parent = CreateTree(workingList, parentSubject, keyProvider, collection);
				}
				else
				{
					ELROVANDiagnostics.TraceWarning
						("Couldn't find parent '{0}' required for '{1}'.", parentKey, thisKey);
				}
			}

			//make sure it's not an infinite loop...
			if(SettingNodeAsParentWouldCreateCycle(parent, node))
			{
				// Dropping the parent sends the node down the parentless path below.
				parent = null;
			}

			//create the item and return it
			if(parent == null)
			{
				ParentLessSubjectFoundEventArgs<TSubject> eventArgs = new ParentLessSubjectFoundEventArgs<TSubject>(node.Subject) { AddUnderRoot = false };

				//raise the event...
				if(ParentlessSubjectFound != null)
				{
					ParentlessSubjectFound(this, eventArgs);
				}

				//did the delegate want to add under the root?
				if(eventArgs.AddUnderRoot)
				{
					// The root key is always present, because the public overload adds it before
					// any recursion.
					parent = workingList[keyProvider.GetRootKey()];
				}
			}

			if(parent != null)
			{
				parent.Children.Add(node);
			}

			return node;

			#endregion
		}

		/// <summary>
		/// Walks up the Parent links from parent; returns true if node is met, and false once the
		/// chain ends. E.g. parent A whose Parent is node B gives true.
		/// </summary>
		private bool SettingNodeAsParentWouldCreateCycle(ComplexTreeNode<TSubject> parent, ComplexTreeNode<TSubject> node)
		{
			#region code

			if(parent == null)
			{
				return false;
			}

			//you can't make yourself a parent
			if(parent == node)
			{
				return true;
			}

			//otherwise, if the parent has an ancestor that is also the child, bam, cycle!
			if(parent.Parent == null)
			{
				return false;
			}
			return SettingNodeAsParentWouldCreateCycle(parent.Parent, node);

			#endregion
		}
	}

	#endregion
}
