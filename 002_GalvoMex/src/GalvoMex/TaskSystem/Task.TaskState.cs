/*
 * Task lifecycle states; an unset state defaults to Idle, its zero value.
 */
namespace GalvoMex.TaskSystem
{
   internal enum TaskState
   {
      Idle,
      Running,
      Finished
   }
}
