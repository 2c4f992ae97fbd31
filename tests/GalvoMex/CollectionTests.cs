/*
 * Covers the GalvoMex.Collections types: topological sorting with and without error checks,
 * priority and monitored queues handing items out in order, and TreeCreator linking subjects by
 * parent key. The class is in the "GalvoMex" xUnit collection, so it never runs in parallel with
 * other classes in that collection, and each test calls Lib.Init first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoMex;
using GalvoMex.Collections;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class CollectionTests
	{
		public CollectionTests() { Lib.Init(); }

		/// <summary>
		/// A dependency matches this item when the needed name equals Name; ToString gives the name
		/// used in the joined results.
		/// </summary>
		class Item : IDependency<string>
		{
			public string Name;
			public string[] Needs = new string[0];
			public IEnumerable<string> Dependencies => Needs;
			public bool IdentifiesDependency(string other) => other == Name;
			public override string ToString() => Name;
		}

		/// <summary>
		/// Turns the items into the list type SortTopologically is called on.
		/// </summary>
		static List<IDependency<string>> Items(params Item[] items) => items.Cast<IDependency<string>>().ToList();

		[Fact]
		public void TopologicalSortPutsDependenciesFirstAndReportsCycles()
		{
			var items = Items(new Item { Name = "app", Needs = new[] { "lib" } }, new Item { Name = "lib", Needs = new[] { "core" } }, new Item { Name = "core" });
			// Dependencies come first: core, then lib, then app; reverse gives the opposite order.
			Assert.Equal("core,lib,app", string.Join(",", items.SortTopologically()));
			Assert.Equal("app,lib,core", string.Join(",", items.SortTopologically(reverse: true)));
			// Two subjects needing the same one is no cycle.
			var diamond = Items(new Item { Name = "app", Needs = new[] { "lib", "util" } }, new Item { Name = "lib", Needs = new[] { "core" } },
				new Item { Name = "util", Needs = new[] { "core" } }, new Item { Name = "core" });
			// core appears once, ahead of both lib and util.
			Assert.Equal("core,lib,util,app", string.Join(",", diamond.SortTopologically(throwOnError: true)));

			var missing = Items(new Item { Name = "app", Needs = new[] { "gone" } });
			// An unknown dependency is skipped unless throwOnError is set, in which case it
			// throws.
			Assert.Equal("app", string.Join(",", missing.SortTopologically()));
			Assert.Throws<InvalidOperationException>(() => missing.SortTopologically(throwOnError: true));

			var cycle = Items(new Item { Name = "a", Needs = new[] { "b" } }, new Item { Name = "b", Needs = new[] { "a" } });
			// Without throwOnError a cycle still returns both items.
			Assert.Equal(2, cycle.SortTopologically().Count);
			Assert.Throws<InvalidOperationException>(() => cycle.SortTopologically(throwOnError: true));
		}

		class Collector : MonitoredQueue<string>
		{
			public readonly List<string> Seen = new List<string>();
			protected override void ItemDequeued(string entry) { lock (Seen) Seen.Add(entry); }
		}

		class PriorityCollector : MonitoredPriorityQueue<int, string>
		{
			public PriorityCollector() { }
			public PriorityCollector(int priority, IEnumerable<string> items) : base(priority, items) { }
			public readonly List<string> Seen = new List<string>();
			protected override void ItemDequeued(string entry) { lock (Seen) Seen.Add(entry); }
		}

		[Fact]
		public void QueuesHandOutItemsInOrder()
		{
			var queue = new PriorityQueue<int, string>();
			queue.Enqueue(5, "low");
			queue.Enqueue(1, "high");
			queue.Enqueue(1, "high2");
			// The lower number comes out first, and equal priorities keep insertion order.
			Assert.Equal(new[] { "high", "high2", "low" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
			// Dequeue on an empty queue returns null.
			Assert.Null(queue.Dequeue());

			var monitored = new Collector();
			monitored.StartMonitoring();
			monitored.Enqueue("a");
			// Enqueuing a list adds each element in list order.
			monitored.Enqueue(new List<string> { "b", "c" });
			// Items are handed to ItemDequeued on another thread, so the test locks Seen and polls
			// with Lib.WaitFor instead of reading at once.
			Assert.True(Lib.WaitFor(() => { lock (monitored.Seen) return monitored.Seen.Count == 3; }));
			Assert.Equal(new[] { "a", "b", "c" }, monitored.Seen);
			monitored.StopMonitoring();

			var prioritized = new PriorityCollector();
			prioritized.Enqueue(9, "later");
			prioritized.Enqueue(1, "first");
			// Monitoring starts after two items are queued and one more is added while running;
			// priority 1 still makes "first" the first handed out.
			prioritized.StartMonitoring();
			prioritized.Enqueue(5, "then");
			Assert.True(Lib.WaitFor(() => { lock (prioritized.Seen) return prioritized.Seen.Count == 3; }));
			Assert.Equal("first", prioritized.Seen[0]);
			prioritized.StopMonitoring();
		}

		[Fact]
		public void MonitoredPriorityQueueStartsWithItsInitialItems()
		{
			// The constructor queues both items at priority 1, and they come out in the given
			// order.
			var prioritized = new PriorityCollector(1, new[] { "a", "b" });
			prioritized.StartMonitoring();
			Assert.True(Lib.WaitFor(() => { lock (prioritized.Seen) return prioritized.Seen.Count == 2; }));
			Assert.Equal(new[] { "a", "b" }, prioritized.Seen);
			prioritized.StopMonitoring();
		}

		class Folder { public int Id, Parent; }

		class FolderKeys : IRelationalKeyProvider<Folder, int>
		{
			public int GetParentKeyValueFor(Folder child) => child.Parent;
			public int GetKeyValueFor(Folder item) => item.Id;
			/// <summary>
			/// Key 0 is the root key, so the subject stored under 0 is the root.
			/// </summary>
			public int GetRootKey() => 0;
		}

		[Fact]
		public void TreeCreatorBuildsTheTreeAndReportsOrphans()
		{
			// Folder 2 is listed before its parent 1, so the tree does not rely on input order;
			// folder 3 names parent 9, which does not exist.
			var folders = new Dictionary<int, Folder> { { 0, new Folder() }, { 2, new Folder { Id = 2, Parent = 1 } }, { 1, new Folder { Id = 1 } }, { 3, new Folder { Id = 3, Parent = 9 } } };
			var creator = new TreeCreator<Folder, int>();
			var orphans = new List<int>();
			// Setting AddUnderRoot attaches the parentless subject to the root instead of dropping
			// it.
			creator.ParentlessSubjectFound += (s, e) => { orphans.Add(e.Subject.Id); e.AddUnderRoot = true; };

			var root = creator.CreateTree(folders, new FolderKeys(), out var nodes);
			Assert.Equal(new[] { 3 }, orphans);
			// Root is depth 0, folder 1 depth 1, folder 2 depth 2.
			Assert.Equal(2, nodes[2].Depth);
			Assert.Same(nodes[1], nodes[2].Parent);
			Assert.Same(root, nodes[3].Parent);
		}
	}
}
