/*
 * An expression contract that wraps one other expression, replaceable through Inner.
 */
namespace GalvoMex.Expressions
{
   internal interface IInvert : IExpression
   {
      IExpression Inner
      {
         get;
         set;
      }
   }
}
