/*
 * Expression contract that adds Check, a parameterless method returning a boolean.
 */
namespace GalvoMex.Expressions {
    internal interface ICheck : IExpression {
        bool Check();
    }
}
