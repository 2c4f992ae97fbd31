/*
 * Evaluates a queue of boolean expressions in postfix order: each check pushes its result onto a
 * stack, and And/Or operators pop two values and push their combination. ExpressionTree holds the
 * queue and, unless it is reusable, one evaluation empties it. A malformed expression gives
 * InvalidExpression instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace GalvoMex.Expressions
{
	public static class RuleEvaluator
	{
		public static EvaluationResult Evaluate(ExpressionTree rules, bool defaultResult)
		{
			bool value1 = false, value2 = false;
			bool result;
			try
			{
				// A null or empty tree is not an error, so the caller's default decides the
				// outcome.
				if (rules == null || rules.Count == 0)
					return defaultResult ? EvaluationResult.True : EvaluationResult.False;

				// Example: the queue [check true, check false, And] pushes true, then pushes
				// false; And then pops both and pushes false, so the result is
				// EvaluationResult.False.
				var stack = new Stack<bool>();
				foreach (IExpression expression in rules.Expressions)
				{
					var combine = expression as ICombine;
					if (combine != null)
					{
						value1 = stack.Pop();
						value2 = stack.Pop();
						stack.Push(combine.Combine(value1, value2));
						continue;
					}
					var check = expression as ICheck;
					stack.Push(check.Check());
				}

				if (stack.Count != 1)
					throw new Exception("The expression does not resolve to a single value.");

				result = stack.Pop();
			}
			catch (Exception er)
			{
				// Any exception here gives InvalidExpression, for example a Pop with fewer than
				// two values on the stack or a check that throws.
				ExceptionHandler.HandleException(er);
				return EvaluationResult.InvalidExpression;
			}
			return result ? EvaluationResult.True : EvaluationResult.False;
		}

		public class ExpressionTree
		{
			public ExpressionTree() : this(false) { }

			public ExpressionTree(bool reusable)
			{
				expressions = new Queue<IExpression>();
				Reusable = reusable;
			}

			public bool Reusable { get; set; }

			private Queue<IExpression> expressions { get; set; }

			public IEnumerable<IExpression> Expressions
			{
				get
				{
					// The count is read before dequeuing, so in a reusable tree the re-enqueued
					// items are yielded once per pass and keep their order.
					int count = expressions.Count;
					for (int i = 0; i < count; i++)
						yield return Dequeue();
				}
			}

			private IExpression Dequeue()
			{
				IExpression expression = expressions.Dequeue();
				// Without this, enumerating consumes the tree, and a second Evaluate sees it
				// empty.
				if (Reusable)
					expressions.Enqueue(expression);
				return expression;
			}

			public void Add(IExpression expression)
			{
				expressions.Enqueue(expression);
			}

			public int Count { get { return expressions.Count; } }
		}

		public struct Operator : ICombine, IExpression
		{
			private Operator(AndOr what) : this()
			{
				Action = what;
			}

			public static Operator And { get { return new Operator(AndOr.And); } }
			public static Operator Or { get { return new Operator(AndOr.Or); } }

			public AndOr Action { get; private set; }

			public bool Combine(bool value1, bool value2)
			{
				switch (Action)
				{
					case AndOr.And:
						return value1 & value2;
					case AndOr.Or:
						return value1 | value2;
					default:
						// Any AndOr value other than And or Or combines to true.
						return true;
				}
			}

			public override bool Equals(object obj)
			{
				if (obj == null) return false;
				if (!(obj is Operator)) return false;
				return Action.Equals(((Operator)obj).Action);
			}

			public static bool operator ==(Operator operator1, Operator operator2)
			{
				return operator1.Equals(operator2);
			}

			public static bool operator !=(Operator operator1, Operator operator2)
			{
				return !operator1.Equals(operator2);
			}

			public override int GetHashCode() { return Action.GetHashCode(); }

			public override string ToString() { return Action.ToString(); }
		}

		public enum AndOr
		{
			And = 0,
			Or = 1,
		}
	}
}
