/*
 * Runs jobs on a fixed set of worker threads, which are either borrowed from a ThreadPoolManager
 * or created and owned by the pool itself. StartJob wraps the delegates in a ThreadPoolJobInfo and
 * offers it to the first idle worker. When all workers are busy, the job waits in a concurrent
 * queue, and each worker that finishes pulls the next job through OnJobFinished. Disposal either
 * hands the workers back to the manager, which detaches them through ReturnDataList, or disposes
 * them. For and ForEach start one job per item and block until every job reports finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace JalviRel.Threading
{
    public class LimitedConcurrencyLevelThreadPool : IDisposable
    {
        #region 变量和属性
        /// <summary>
        /// A shared empty list that ReturnDataList swaps in, so a released pool finds no workers to
        /// offer jobs to.
        /// </summary>
        private static readonly IReadOnlyList<ThreadPoolThreadInfo> defaultThreadDataList = new List<ThreadPoolThreadInfo>();

        private bool _disposed = false;

        private IReadOnlyList<ThreadPoolThreadInfo> _threadDataList;
        internal ThreadPoolManager ThreadPoolManager { get; private set; }
          
        private int _jobId;
        private ConcurrentQueue<ThreadPoolJobInfo> _waitJobList;

        /// <summary>
        /// Used when no handler is passed: it rethrows the job's exception from inside the worker's
        /// catch block, which ends that worker's loop.
        /// </summary>
        private EventHandler<ExceptionEventArgs> _defaultExceptFunc;

        /// <summary>
        /// Equals the number of workers actually held, which for a borrowed pool can be fewer than
        /// were requested.
        /// </summary>
        public int MaxThreadNum
        {
            get
            {
                return this._threadDataList.Count;
            }
        }
        public ThreadPriority ThreadPriority { get; private set; }
        #endregion

        #region 构造和析构
        internal LimitedConcurrencyLevelThreadPool(ThreadPoolManager threadPoolManager, IReadOnlyList<ThreadPoolThreadInfo> threadDataList, ThreadPriority threadPriority)
        {
            this._jobId = 0;
            this.ThreadPriority = threadPriority;
            this._waitJobList = new ConcurrentQueue<ThreadPoolJobInfo>();          
            this._defaultExceptFunc = (sender, args) => 
            {
                throw args.ExceptionObject;
            };

            this.ThreadPoolManager = threadPoolManager;
            this._threadDataList = threadDataList;
            foreach (var tmpThreadData in this._threadDataList)
            {
                // Workers call back into their ThreadPool when a job ends, so each one must point
                // at this pool.
                tmpThreadData.ThreadPool = this;
            }
        }
        public LimitedConcurrencyLevelThreadPool(int maxThreadNum, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            this._jobId = 0;
            this.ThreadPriority = threadPriority;
            this._waitJobList = new ConcurrentQueue<ThreadPoolJobInfo>();
            this._defaultExceptFunc = (sender, args) =>
            {
                throw args.ExceptionObject;
            };

            this.ThreadPoolManager = null;
            this._threadDataList = null;
            // The count is clamped to 1..128, so 0 gives one worker and 500 gives 128.
            if (maxThreadNum < 1)
            {
                maxThreadNum = 1;
            }
            else if (maxThreadNum > 128)
            {
                maxThreadNum = 128;
            }
            var tmpList = new List<ThreadPoolThreadInfo>();
            for (int i = 0; i < maxThreadNum; i++)
            {
                var tmpThreadInfo = ThreadPoolManager.CreateThreadInfo(threadPriority);
                tmpThreadInfo.ThreadPool = this;
                tmpList.Add(tmpThreadInfo);
            }
            this._threadDataList = tmpList;
        }
        ~LimitedConcurrencyLevelThreadPool()
        {
            this.Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            { 
            }

            // Borrowed workers go back to the manager; workers this pool created are disposed, and
            // disposing each one waits for its loop to end.
            if (this.ThreadPoolManager != null)
            {
                this.ThreadPoolManager.ReleaseThreadPool(this);
            }
            else 
            {
                //本身没有线程池则全部释放
                foreach (var item in this._threadDataList)
                {
                    item.Dispose();
                }
            }
            this._threadDataList = null;
            this._disposed = true;
        }
        #endregion

        #region 新任务管理
        /// <summary>
        /// Called on the worker's thread after the worker has cleared its Used flag. At most one
        /// queued job is taken. If another caller claimed the worker in between, the job goes back
        /// through TryRunSingleJob, which may queue it again.
        /// </summary>
        internal void OnJobFinished(ThreadPoolThreadInfo threadInfo) 
        {
            ThreadPoolJobInfo tmpJobInfo = null;
            if (this._waitJobList.TryDequeue(out tmpJobInfo))
            {
                if (!threadInfo.TryToUse(tmpJobInfo))
                {
                    this.TryRunSingleJob(tmpJobInfo);
                }
            }
        }
        /// <summary>
        /// Detaches every worker so that a finished job no longer calls back into this pool, and
        /// hands the list to the manager.
        /// </summary>
        internal IReadOnlyList<ThreadPoolThreadInfo> ReturnDataList() 
        {
            var tmpList = this._threadDataList;
            this._threadDataList = defaultThreadDataList;
            foreach (var item in tmpList)
            {
                item.ThreadPool = null;
            }
            return tmpList;
        }
        /// <summary>
        /// Takes the first idle worker. If none is free, the job is queued, returns false here, and
        /// is run later from OnJobFinished. A worker that finished before the job was queued found
        /// the queue empty, so idle workers are offered the queue once more after queuing.
        /// </summary>
        private bool TryRunSingleJob(ThreadPoolJobInfo jobInfo)
        {
            // The local copy of the list keeps both loops on the same workers, even if
            // ReturnDataList swaps the field in the meantime.
            var tmpDataList = this._threadDataList;
            foreach (var item in tmpDataList)
            {
                if (item.TryToUse(jobInfo))
                {
                    return true;
                }
            }
            this._waitJobList.Enqueue(jobInfo);
            foreach (var item in tmpDataList)
            {
                if (!item.Used.Get())
                {
                    this.OnJobFinished(item);
                }
            }
            return false;
        }
        /// <summary>
        /// Parameterless delegates are wrapped so that they ignore the data argument, which is
        /// passed as null.
        /// </summary>
        public IThreadPoolJobInfo StartJob(ThreadStart threadFunc)
        {
            return this.StartJob((obj) => threadFunc(), null, null, null, this._defaultExceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ThreadStart threadFunc, EventHandler<ExceptionEventArgs> exceptFunc)
        {
            return this.StartJob((obj) => threadFunc(), null, null, null, exceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ParameterizedThreadStart threadFunc, object threadData)
        {
            return this.StartJob(threadFunc, threadData, null, null, this._defaultExceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ParameterizedThreadStart threadFunc, object threadData, EventHandler<ExceptionEventArgs> exceptFunc)
        {
            return this.StartJob(threadFunc, threadData, null, null, exceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ThreadStart threadFunc, ThreadStart finallyFunc)
        {
            return this.StartJob((obj) => threadFunc(), null, (obj) => finallyFunc(), null, this._defaultExceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ThreadStart threadFunc, ThreadStart finallyFunc, EventHandler<ExceptionEventArgs> exceptFunc)
        {
            return this.StartJob((obj) => threadFunc(), null, (obj) => finallyFunc(), null, exceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ParameterizedThreadStart threadFunc, object threadData, ParameterizedThreadStart finallyFunc, object finallyFuncData)
        {
            return this.StartJob(threadFunc, threadData, finallyFunc, finallyFuncData, this._defaultExceptFunc);
        }
        public IThreadPoolJobInfo StartJob(ParameterizedThreadStart threadFunc, object threadData, ParameterizedThreadStart finallyFunc, object finallyFuncData, EventHandler<ExceptionEventArgs> exceptFunc)
        {
            // Ids start at 1 and stay unique across threads through Interlocked.Increment.
            int jobId = Interlocked.Increment(ref this._jobId);
            var tmpJobInfo = new ThreadPoolJobInfo(jobId, threadFunc, threadData, finallyFunc, finallyFuncData, exceptFunc);
            this.TryRunSingleJob(tmpJobInfo);
            // The job is returned whether it started now or was queued; Join on it waits in either
            // case.
            return tmpJobInfo;
        }
        /// <summary>
        /// Joins the jobs one after another, so it returns only after the slowest job has finished.
        /// </summary>
        public static void WaitAll(IEnumerable<IThreadPoolJobInfo> jobList)
        {
            foreach (var item in jobList)
            {
                item.Join();
            }
        }
        #endregion

        #region Parallel模仿
        public void For(int fromInclusive, int toExclusive, Action<int> body)
        {
            var tmpList = new List<IThreadPoolJobInfo>();
            for (int i = fromInclusive; i < toExclusive; i++)
            {
                // The index travels as the job's data object and is unboxed back to int, so each
                // call sees its own value and not the shared loop variable.
                var tmpJobInfo = this.StartJob((obj) => 
                {
                    body((int)obj);
                }, i);
                tmpList.Add(tmpJobInfo);
            }
            WaitAll(tmpList);
        }
        public void For(long fromInclusive, long toExclusive, Action<long> body)
        {
            var tmpList = new List<IThreadPoolJobInfo>();
            for (long i = fromInclusive; i < toExclusive; i++)
            {
                var tmpJobInfo = this.StartJob((obj) =>
                {
                    body((long)obj);
                }, i);
                tmpList.Add(tmpJobInfo);
            }
            WaitAll(tmpList);
        }
        public void ForEach<TSource>(IEnumerable<TSource> source, Action<TSource> body)
        {
            var tmpList = new List<IThreadPoolJobInfo>();
            foreach (var srcItem in source)
            {
                var tmpJobInfo = this.StartJob((obj) =>
                {
                    body((TSource)obj);
                }, srcItem);
                tmpList.Add(tmpJobInfo);
            }
            // Blocks the caller until every item's job is finished; a job whose exception handler
            // rethrows is still marked finished.
            WaitAll(tmpList);
        }
        #endregion
    }
}
