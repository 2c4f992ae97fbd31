/*
 * Tests the library's exception handler, task manager, event helper and postfix rule evaluator.
 * Each test's constructor calls Lib.Init, which runs the static constructor in Lib so the
 * collecting sink replaces the default sinks before any handler runs. The task tests build a
 * manager from this test assembly, where it finds the three Task subclasses below. OkTask succeeds
 * only for the "go" parameter, ThrowingTask waits for OkTask and then throws, and GateTask blocks
 * on a static event that a test can close and reopen. Rules are built as postfix sequences of
 * checks and operators.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using GalvoMex;
using GalvoMex.Expressions;
using GalvoMex.TaskSystem;
using Xunit;

namespace Tests.GalvoMex
{
	public class OkTask : Task
	{
		public override string Name => "ok";
		/// <summary>
		/// Returns true only when the parameter is the string "go": null gives false, and any
		/// non-string makes the cast throw.
		/// </summary>
		protected override bool Execute(object taskRunParameters) { ReportProgress(150, "past the end"); return (string)taskRunParameters == "go"; }
	}

	public class ThrowingTask : Task
	{
		public override string Name => "throws";
		/// <summary>
		/// The exception escapes Execute, so the progress test expects this task to end with the
		/// outcome Failed.
		/// </summary>
		protected override bool Execute(object taskRunParameters) { WaitFor<OkTask>(); throw new InvalidOperationException("task broke"); }
	}

	public class GateTask : Task
	{
		/// <summary>
		/// The event starts signalled, so GateTask returns at once unless a test calls Reset; it is
		/// static, so every manager and run shares it. After 10 seconds unsignalled, WaitOne
		/// returns false.
		/// </summary>
		public static readonly ManualResetEvent Gate = new ManualResetEvent(true);
		public override string Name => "gate";
		protected override bool Execute(object taskRunParameters) { return Gate.WaitOne(10000); }
	}

	/// <summary>
	/// The named collection disables parallel runs, because the sinks, loggers and logging switch
	/// are per process.
	/// </summary>
	[Collection("GalvoMex")]
	public class HandlingTests
	{
		public HandlingTests() { Lib.Init(); }

		[Fact]
		public void HandledExceptionsReachTheSinksWithTheirContext()
		{
			string marker = Lib.Unique("ctx");
			try { throw new InvalidOperationException("broken"); }
			catch (Exception ex)
			{
				// The expected sink text is the formatted context, then ": ", then the exception
				// message, so "{0}" with 7 gives "<marker> 7: broken".
				ExceptionHandler.HandleException(ex, marker + " {0}", 7);
				// With an empty argument array the context is expected verbatim, braces included,
				// rather than passed to string.Format, which would reject "{GUID}".
				ExceptionHandler.HandleException(ex, marker + " {GUID}.upm", new object[0]);
			}
			Assert.True(CollectSink.Has(marker + " 7: broken"));
			Assert.True(CollectSink.Has(marker + " {GUID}.upm: broken"));
			// The reported text also carries the type-qualified name of the method that called the
			// handler.
			Assert.True(CollectSink.Has("HandlingTests.HandledExceptionsReachTheSinksWithTheirContext"));

			string quiet = Lib.Unique("quiet");
			// The disposable suppresses the sinks only inside this block.
			using (ExceptionHandler.SinkDisabler)
			{
				ExceptionHandler.HandleException(new Exception(quiet));
			}
			Assert.False(CollectSink.Has(quiet));
		}

		[Fact]
		public void TasksCompleteOrFailAndReportProgress()
		{
			var manager = TaskManager.CreateManager(typeof(OkTask).Assembly);
			var progress = new List<int>();
			var allDone = new ManualResetEvent(false);
			// Progress is raised on worker threads, so the list is locked and only the "ok" task's
			// reports are kept.
			manager.TaskProgress += (s, e) => { if (e.TaskName == "ok") lock (progress) progress.Add(e.Percentage); };
			manager.AllTasksCompleted += (s, e) => allDone.Set();

			Assert.True(manager.Run("go", true));
			Assert.True(allDone.WaitOne(10000));
			Assert.Equal(TaskOutcome.Success, manager.GetTask<OkTask>().Outcome);
			Assert.Equal(TaskOutcome.Failed, manager.GetTask<ThrowingTask>().Outcome);
			// State may not yet be Finished when AllTasksCompleted fires, so it is polled rather
			// than asserted at once.
			Assert.True(Lib.WaitFor(() => manager.GetTask<ThrowingTask>().State == TaskState.Finished));
			// Progress arrives from worker threads in any order; 150 is reported as 100.
			Assert.True(Lib.WaitFor(() => { lock (progress) return progress.Count == 3; }));
			lock (progress) { progress.Sort(); Assert.Equal(new[] { 0, 100, 100 }, progress); }
		}

		[Fact]
		public void ASecondRunWaitsForItsOwnTasks()
		{
			var manager = TaskManager.CreateManager(typeof(OkTask).Assembly);
			int completed = 0;
			manager.AllTasksCompleted += (s, e) => Interlocked.Increment(ref completed);
			Assert.True(manager.Run("go", true));
			Assert.True(Lib.WaitFor(() => completed == 1));
			// Closing the gate makes the second run's GateTask block, so that run cannot complete.
			GateTask.Gate.Reset();
			try
			{
				Assert.True(manager.Run("go", true));
				Thread.Sleep(300);
				// The count is still 1, so the second run's completion waits for its own blocked
				// task.
				Assert.Equal(1, completed);
			}
			finally { GateTask.Gate.Set(); }
			Assert.True(Lib.WaitFor(() => completed == 2));
			// The pause shows that no extra completion event arrives after the second run's.
			Thread.Sleep(300);
			Assert.Equal(2, completed);

			// The library's own assembly holds only the manager's waiter, which is no task to wait for.
			var own = TaskManager.CreateManager(typeof(TaskManager).Assembly);
			var ownDone = new ManualResetEvent(false);
			own.AllTasksCompleted += (s, e) => ownDone.Set();
			// A manager with no tasks still raises AllTasksCompleted.
			Assert.True(own.Run(null, true));
			Assert.True(ownDone.WaitOne(10000));
		}

		[Fact]
		public void RemoveCallersEmptiesTheCallersEvent()
		{
			EventHandler<EventArgs> handler = (s, e) => { };
			handler += (s, e) => { };
			// Both attached handlers go, leaving the delegate null.
			EventOperations.RemoveCallers(ref handler);
			Assert.Null(handler);
		}

		class Value : ICheck
		{
			readonly bool _value;
			public Value(bool value) { _value = value; }
			public bool Check() => _value;
		}

		/// <summary>
		/// Neither a check nor an operator, so a rule holding it is invalid.
		/// </summary>
		class Other : IExpression { }

		/// <summary>
		/// Parts are added in argument order, which is the postfix order the evaluator reads.
		/// </summary>
		static RuleEvaluator.ExpressionTree Rule(params IExpression[] parts)
		{
			var tree = new RuleEvaluator.ExpressionTree();
			foreach (var part in parts) tree.Add(part);
			return tree;
		}

		[Fact]
		public void RulesEvaluateInPostfixOrder()
		{
			IExpression t = new Value(true), f = new Value(false), and = RuleEvaluator.Operator.And, or = RuleEvaluator.Operator.Or;
			// (true or false) and false
			Assert.Equal(EvaluationResult.False, RuleEvaluator.Evaluate(Rule(t, f, or, f, and), true));
			// true or (false and false)
			Assert.Equal(EvaluationResult.True, RuleEvaluator.Evaluate(Rule(t, f, f, and, or), false));
			// An empty rule evaluates to True here.
			Assert.Equal(EvaluationResult.True, RuleEvaluator.Evaluate(Rule(), true));

			// Built with true, the tree gives the same result on a second Evaluate, so evaluating
			// it does not use it up.
			var reusable = new RuleEvaluator.ExpressionTree(true);
			reusable.Add(t);
			Assert.Equal(EvaluationResult.True, RuleEvaluator.Evaluate(reusable, false));
			Assert.Equal(EvaluationResult.True, RuleEvaluator.Evaluate(reusable, false));
		}

		[Fact]
		public void MalformedRulesAreInvalid()
		{
			IExpression t = new Value(true), and = RuleEvaluator.Operator.And;
			// And needs two operands but finds one.
			Assert.Equal(EvaluationResult.InvalidExpression, RuleEvaluator.Evaluate(Rule(t, and), true));
			// Two values remain with no operator to join them.
			Assert.Equal(EvaluationResult.InvalidExpression, RuleEvaluator.Evaluate(Rule(t, t), true));
			Assert.Equal(EvaluationResult.InvalidExpression, RuleEvaluator.Evaluate(Rule(t, new Other(), and), true));
		}
	}
}
