/*
 * Keeps a bag of idle, already running worker threads and lends groups of them out as
 * LimitedConcurrencyLevelThreadPool instances. AquireThreadPool takes workers of the requested
 * priority from the bag and creates new ones when allowed. The lent pool gives its workers back
 * through ReleaseThreadPool when it is disposed. TotalThreadCount counts every worker created, and
 * UsedThreadCount counts those currently lent out. The For and ForEach helpers borrow a pool for
 * one call and return it at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace JalviRel.Threading
{
    /// <summary>
    /// 该类主要用于任务分解，线程池线程主要作者管理和任务分解任务使用，不建议使用自主线程来阻塞池中线程
    /// 由于此线程线程按任务数动态增加，推荐根据总线程数来设定最大线程池的最大线程数
    /// </summary>
    public sealed class ThreadPoolManager : IDisposable
    {
        #region 变量和属性
        private ConcurrentBag<ThreadPoolThreadInfo> _threadDataList;
        private volatile int _totalThreadCount;
        public int TotalThreadCount
        {
            get
            {
                return this._totalThreadCount;
            }
        }
        private volatile int _usedThreadCount;
        public int UsedThreadCount
        {
            get
            {
                return this._usedThreadCount;
            }
        }
        #endregion

        #region 构造和析构
        /// <summary>
        /// Pre-creates threadNum running workers of Normal priority; a count of zero or less
        /// creates none.
        /// </summary>
        public ThreadPoolManager(int threadNum)
        {
            this._threadDataList = new ConcurrentBag<ThreadPoolThreadInfo>();
            for (int i = 0; i < threadNum; i++)
            {
                var tmpThreadInfo = CreateThreadInfo(ThreadPriority.Normal);
                this._threadDataList.Add(tmpThreadInfo);
                this._totalThreadCount++;
            }
        }
        private bool disposedValue = false;

        // 要检测冗余调用
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                // Only workers idle in the bag are disposed at this point.
                foreach (var item in this._threadDataList)
                {
                    item.Dispose();
                }
                disposedValue = true;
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
        internal static ThreadPoolThreadInfo CreateThreadInfo(ThreadPriority threadPriority)
        {
            var tmpThreadInfo = new ThreadPoolThreadInfo(threadPriority);
            tmpThreadInfo.Start();
            return tmpThreadInfo;
        }
        public LimitedConcurrencyLevelThreadPool AquireThreadPool(int maxThreadNum, bool canCreateNewThread = true, ThreadPriority threadPriority = ThreadPriority.Normal)
        {
            // Accepts 1..1024; for example, 0 or 2000 throws before any worker is taken.
            if (maxThreadNum <= 0 || maxThreadNum > 1024)
            {
                throw new ArgumentOutOfRangeException("maxThreadNum" + maxThreadNum + "超过范围");
            }

            var tmpList = new List<ThreadPoolThreadInfo>();
            var cacheList = new List<ThreadPoolThreadInfo>();

            // Each taken worker counts as used at once. Workers of another priority are held aside
            // and put back after the loop. With 3 Normal and 2 Highest idle workers and a request
            // for 4 Normal, all 5 are taken and the 2 Highest return. When creation is allowed,
            // one new Normal worker is added, so TotalThreadCount rises by 1 and UsedThreadCount
            // by 4.
            while (true)
            {
                ThreadPoolThreadInfo threadInfo = null;
                if (this._threadDataList.TryTake(out threadInfo))
                {
                    Interlocked.Increment(ref this._usedThreadCount);

                    if (threadInfo.ThreadPriority == threadPriority)
                    {
                        tmpList.Add(threadInfo);
                    }
                    else
                    {
                        cacheList.Add(threadInfo);
                    }

                    if (tmpList.Count == maxThreadNum)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            foreach (var item in cacheList)
            {
                this._threadDataList.Add(item);
                Interlocked.Decrement(ref this._usedThreadCount);
            }
            // Without creation, the pool may hold fewer workers than requested; with no workers at
            // all, the call throws ArgumentException.
            if (canCreateNewThread)
            {
                for (int i = tmpList.Count; i < maxThreadNum; i++)
                {
                    var threadInfo = CreateThreadInfo(threadPriority);
                    tmpList.Add(threadInfo);

                    Interlocked.Increment(ref this._totalThreadCount);
                    Interlocked.Increment(ref this._usedThreadCount);
                }
            }
            if (tmpList.Count > 0)
            {
                return new LimitedConcurrencyLevelThreadPool(this, tmpList, threadPriority);
            }
            else 
            {
                throw new ArgumentException("空闲线程不足");
            }
        }
        /// <summary>
        /// Returns the pool's threads to the bag and lowers the used count once per thread; after
        /// the manager is disposed, the threads are disposed instead.
        /// </summary>
        internal void ReleaseThreadPool(LimitedConcurrencyLevelThreadPool threadPool) 
        {
            var tmpList = threadPool.ReturnDataList();
            foreach (var item in tmpList)
            {
                if (this.disposedValue) item.Dispose(); else this._threadDataList.Add(item);
                Interlocked.Decrement(ref this._usedThreadCount);
            }
        }
        #endregion

        #region Parallel模仿
        public void For(int fromInclusive, int toExclusive, Action<int> body, int maxThreadNum = 0)
        {
            // The default thread count is the range length clamped to 1..4: For(0, 10) uses 4,
            // For(0, 2) uses 2, and an empty range still asks for 1.
            if (maxThreadNum <= 0)
            {
                maxThreadNum = Math.Max(1, Math.Min(4, toExclusive - fromInclusive));
            }
            // Disposing the pool at the end of the using block returns its workers to this manager
            // after all jobs have finished.
            using (var tPool = this.AquireThreadPool(maxThreadNum))
            {
                tPool.For(fromInclusive, toExclusive, body);
            }
        }
        public void For(long fromInclusive, long toExclusive, Action<long> body, int maxThreadNum = 0)
        { 
            if (maxThreadNum <= 0) 
            {
                maxThreadNum = Math.Max(1, Math.Min(4, (int)(toExclusive - fromInclusive)));
            }   
            using (var tPool = this.AquireThreadPool(maxThreadNum)) 
            {
                tPool.For(fromInclusive, toExclusive, body);
            }
        }
        public void ForEach<TSource>(IEnumerable<TSource> source, Action<TSource> body, int maxThreadNum = 0)
        {
            if (maxThreadNum <= 0)
            {
                // Count() enumerates the source once here, and the pool's ForEach enumerates it
                // again.
                maxThreadNum = Math.Max(1, Math.Min(4, source.Count()));
            }
            using (var tPool = this.AquireThreadPool(maxThreadNum))
            {
                tPool.ForEach(source, body);
            }
        }
        #endregion
    }
}
