/*
 * Carries one job's delegates, their data arguments and its exception handler. It also holds flags
 * that the worker sets: IsStarted when a worker claims the job, and IsFinished once the job has
 * run, even if it threw.
 */
using System;
using System.Threading;

namespace JalviRel.Threading
{
    class ThreadPoolJobInfo : IThreadPoolJobInfo
    {
        public int JobId { get; private set; }
        public ParameterizedThreadStart ThreadFunc { get; private set; }
        public object ThreadData { get; private set; }
        public ParameterizedThreadStart FinallyFunc { get; private set; }
        public object FinallyFuncData { get; private set; }
        public EventHandler<ExceptionEventArgs> ExceptionFunc { get; private set; }
        public bool IsStarted { get; internal set; }
        public bool IsFinished { get; internal set; }

        public ThreadPoolJobInfo(int jobId, 
            ParameterizedThreadStart threadFunc, object threadData, 
            ParameterizedThreadStart finallyFunc, object finallyFuncData,
            EventHandler<ExceptionEventArgs> exceptFunc)
        {
            this.JobId = jobId;
            this.ThreadFunc = threadFunc;
            this.ThreadData = threadData;
            this.FinallyFunc = finallyFunc;
            this.FinallyFuncData = finallyFuncData;
            this.ExceptionFunc = exceptFunc;
            this.IsStarted = false;
            this.IsFinished = false;
        }
        /// <summary>
        /// Polls every 2 ms instead of waiting on a signal, and blocks the calling thread until the
        /// worker's finally block sets IsFinished.
        /// </summary>
        public void Join()
        {
            while (!this.IsFinished)
            {
                Thread.Sleep(2);
            }
        }
    }
}
