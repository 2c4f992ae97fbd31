/*
 * Evaluates a rule set, held as a postfix queue of checks and And/Or operators, to one boolean.
 * ExpressionTree keeps the queue and hands out the items in insertion order. Evaluate pushes each
 * check result onto a stack and folds the top two values with each operator. A reusable tree puts
 * every item back after handing it out, so it can be evaluated again; a non-reusable tree is
 * emptied by one evaluation.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GalvoMex.Expressions {
	internal static class RuleEvaluator {
		
		public class  ExpressionTree  {
			
			public ExpressionTree() :
			    this(false) {
			}
			
			public ExpressionTree(bool reusable) {
				this.expressions = new Queue<IExpression>();
				this.Reusable = reusable;
			}
			
			public bool Reusable {
				get;
				set;
			}
			
			private System.Collections.Generic.Queue<IExpression> expressions {
				get;
				set;
			}
			
			public IEnumerable<IExpression> Expressions {
				get {
					// Count is read once because a reusable tree re-enqueues each item, so looping
					// until the queue is empty would never end; one pass yields each item once.
					int expressionsCount = this.Count;
					for (int i = 0; i < expressionsCount; i++) {
						yield return this.Dequeue();
					}
				}
			}
			
			private IExpression Dequeue() {
				IExpression result = (this.expressions.Dequeue ());
				if ((this.Reusable == true)) {
					this.expressions.Enqueue(result);
				}
				return result;
			}
			
			public void Add(IExpression expression) {
				this.expressions.Enqueue(expression);
			}
			
			public int Count {
				get {
					return this.expressions.Count;
				}
			}
		}
		
		public static bool Evaluate(ExpressionTree rules, bool defaultResult) {
			bool result = false;
			try {
				// defaultResult is returned only for a null or empty tree. An exception during
				// evaluation, such as popping an empty stack or calling Check on a non-check item,
				// leaves the result false.
				if (((rules != null) 
							&& (rules.Count != 0))) {
					bool right;
					bool left;
					Stack<bool> evaluationResults = new Stack<bool>();
					// Example: checks A and B, then And. A and B are pushed, the operator pops B
					// as right and A as left, and pushes A && B.
					foreach (IExpression expression in rules.Expressions) {
						if (expression is ICombine) {
							ICombine combinator = ((ICombine)(expression));
							right = evaluationResults.Pop();
							left = evaluationResults.Pop();
							evaluationResults.Push(combinator.Combine(right, left));
						}
						else {
							ICheck check = (expression as ICheck);
							bool checkResult = check.Check();
							evaluationResults.Push(checkResult);
						}
					}
					// A well-formed postfix sequence leaves exactly one value; any other count
					// gives false with a warning rather than defaultResult.
					if ((evaluationResults.Count != 1)) {
						ELROVANDiagnostics.TraceWarning(Resources.GetString(Resources.ID.Rules_Evaluator_Not_Evaluated));
						return false;
					}
					result = evaluationResults.Pop();
				}
				else {
					return defaultResult;
				}
			}
			catch (Exception exception) {
				ExceptionHandler.HandleException(exception);
			}
			return result;
		}
		
		public enum AndOr {
			
			And = 0,
			
			Or = 1,
		}
		
		public struct Operator : ICombine, IExpression {
			
			private Operator(AndOr what) {
				this = new Operator();
				this.Action = what;
			}
			
			public AndOr Action {
				get;
				private set;
			}
			
			public static Operator And {
				get {
					return new Operator(AndOr.And);
				}
			}
			
			public static Operator Or {
				get {
					return new Operator(AndOr.Or);
				}
			}
			
			public bool Combine(bool value1, bool value2) {
				switch (this.Action) {
					case AndOr.And:
						return (value1 && value2);
					case AndOr.Or:
						return (value1 || value2);
					default:
						// Not reached for the two defined members; any other Action value combines
						// to true.
						return true;
				}
			}
			
			public override bool Equals(object obj) {
				if (((obj != null) 
							&& (obj is Operator))) {
					Operator operand = ((Operator)(obj));
					return Operator.Equals(this.Action, operand.Action);
				}
				return false;
			}
			
			public override int GetHashCode() {
				return this.Action.GetHashCode();
			}
			
			public override string ToString() {
				return this.Action.ToString();
			}
		}
	}
}
