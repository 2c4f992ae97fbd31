/*
 * Outcome of an evaluation: -1 marks an invalid expression, and 0 and 1 stand for false and true.
 */
namespace GalvoMex.Expressions
{
	public enum EvaluationResult
	{
		InvalidExpression = -1,
		False = 0,
		True = 1
	}
}
