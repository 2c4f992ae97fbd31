/*
 * Task outcomes; an unset outcome defaults to Unknown, its zero value.
 */
namespace GalvoMex.TaskSystem
{
   internal enum TaskOutcome
   {
      Unknown,
      Success,
      Failed
   }
}
