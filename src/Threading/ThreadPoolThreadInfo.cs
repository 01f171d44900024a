/*
 * Wraps one long-running Task that sleeps on a ManualResetEvent until a job is handed to it.
 * TryToUse claims the worker through its Used flag, stores the job and sets the event. The loop
 * runs the job, marks it finished, resets the event, clears Used and then asks its pool for a
 * queued job. Dispose raises the stop flag and signals the event so the loop wakes and exits, then
 * waits for the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace JalviRel.Threading
{
    public class ThreadPoolThreadInfo : IDisposable
    {
        #region 变量和属性
        private bool _disposing;
        private Task _innerThread;
        private readonly ManualResetEvent _manualResetEvent;
        private ThreadPoolJobInfo _currJobInfo;
        public ThreadPriority ThreadPriority { get; private set; }
        //used不要判断单独拿，要判断一起，否则会出现意料不到的结果导致数据紊乱
        public AtomicBool Used { get; private set; }
        public LimitedConcurrencyLevelThreadPool ThreadPool { get; set; }
        #endregion

        #region 构造和析构
        internal ThreadPoolThreadInfo(ThreadPriority threadPriority)
        {
            this._disposing = false;
            this.Used = new AtomicBool(false);
            this._manualResetEvent = new ManualResetEvent(false);
            this._currJobInfo = null;
            this.ThreadPriority = threadPriority;
        }
        private bool disposedValue = false;

        // 要检测冗余调用
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                this._disposing = true;
                this._manualResetEvent.Set();
                try
                {
                    // Wait rethrows the exception of a job that ended the loop without a handler.
                    if (this._innerThread != null)
                    {
                        this._innerThread.Wait();
                    }
                }
                finally
                {
                    this._manualResetEvent.Dispose();
                    disposedValue = true;
                }
            }
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
        }
        #endregion

        #region 功能方法
        internal void Start()
        {
            // LongRunning asks the scheduler for a dedicated thread, since the loop blocks for the
            // worker's whole life.
            this._innerThread = Task.Factory.StartNew(this.InnerThreadFunc, TaskCreationOptions.LongRunning);
        }
        private void InnerThreadFunc()
        {
            // The stop flag is checked only at the top of each pass, so a running job always
            // finishes first.
            while (!this._disposing)
            {
                this._manualResetEvent.WaitOne();

                if (this._currJobInfo != null)
                {
                    try
                    {
                        if (this._currJobInfo.ThreadFunc != null)
                            this._currJobInfo.ThreadFunc(this._currJobInfo.ThreadData);

                        if (this._currJobInfo.FinallyFunc != null)
                            this._currJobInfo.FinallyFunc(this._currJobInfo.FinallyFuncData);
                    }
                    catch (Exception ex)
                    {
                        if (this._currJobInfo.ExceptionFunc != null)
                        {
                            this._currJobInfo.ExceptionFunc(this._currJobInfo, new ExceptionEventArgs(ex, null));
                        }
                        else
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Set in finally so that Join returns even when the job or its handler
                        // threw.
                        this._currJobInfo.IsFinished = true;
                    }
                    this._currJobInfo = null;
                }

                // The event is reset and the job cleared before Used goes false. In the other
                // order, a TryToUse landing in between could set the event and then have that
                // signal erased, leaving its job unrun.
                this._manualResetEvent.Reset();
                this.Used.Set(false);
                if (this.ThreadPool != null)
                {
                    this.ThreadPool.OnJobFinished(this);
                }
            }
        }
        internal bool TryToUse(ThreadPoolJobInfo jobInfo)
        {
            // Only the caller for which CompareExchange returns false owns the worker; the job is
            // stored before the event is set, so the woken loop sees it.
            if (this.Used.CompareExchange(true, false))
                return false;

            this._currJobInfo = jobInfo;
            jobInfo.IsStarted = true;
            this._manualResetEvent.Set();

            return true;
        }
        #endregion
    }
}
