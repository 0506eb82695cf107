/*
 * Declares a callback type that receives the integer id of a finished task.
 */
namespace Lotus.Threading
{
    public delegate void TaskFinishedDelegate(int taskId);
}
