/*
 * Declares a job's id, its thread data, a started flag and a parameterless Join.
 */
namespace JalviRel.Threading
{
    public interface IThreadPoolJobInfo
    {
        int JobId { get; }
        object ThreadData { get; }
        bool IsStarted { get; }
        void Join();
    }
}
