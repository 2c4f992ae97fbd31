/*
 * Expression contract whose Check method yields a single boolean result.
 */
namespace GalvoMex.Expressions
{
    interface ICheck : IExpression
    {
        bool Check();
    }
}
