/*
 * Expression that merges two boolean values into one result.
 */
namespace GalvoMex.Expressions
{
	public interface ICombine : IExpression
	{
		bool Combine(bool value1, bool value2);
	}
}
