/*
 * An expression contract that merges two boolean values into one result.
 */
namespace GalvoMex.Expressions
{
   internal interface ICombine : IExpression
   {
      bool Combine(bool value1, bool value2);
   }
}
