/*
 * Task lifecycle states; Idle is 0, so a state that was never set reads as Idle.
 */
namespace GalvoMex.TaskSystem
{
    public enum TaskState { Idle, Running, Finished }
}
