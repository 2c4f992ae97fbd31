namespace GalvoMex.Expressions
{
	/// <summary>
	/// Marker for the parts of a rule: checks, combining operators and brackets.
	/// </summary>
	public interface IExpression
	{
	}
}
