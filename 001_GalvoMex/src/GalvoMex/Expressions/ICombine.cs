/*
 * Expression contract that merges two booleans into one through Combine.
 */
namespace GalvoMex.Expressions
{
    interface ICombine : IExpression
    {
        bool Combine(bool value1, bool value2);
    }
}
