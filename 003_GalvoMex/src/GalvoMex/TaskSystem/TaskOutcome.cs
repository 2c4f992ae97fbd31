/*
 * Task result; Unknown is 0, so an outcome that was never set reads as Unknown.
 */
namespace GalvoMex.TaskSystem
{
    public enum TaskOutcome { Unknown, Success, Failed }
}
