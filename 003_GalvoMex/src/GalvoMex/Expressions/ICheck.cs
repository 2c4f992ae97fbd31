/*
 * Expression that evaluates on its own to a single boolean result.
 */
namespace GalvoMex.Expressions
{
	public interface ICheck : IExpression
	{
		bool Check();
	}
}
