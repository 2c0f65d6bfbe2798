/*
 * Wraps a List of TKeypadResponse in a queue that several threads can share. Every operation takes
 * the Monitor lock on the list itself, so a producer can Add responses while a consumer takes them
 * in arrival order with Get. Get removes the oldest item, while Read and ReadNext only look at
 * items. LockList and UnlockList let a caller hold the same lock across several calls, and because
 * Monitor is re-entrant the other methods still work from that thread inside such a block.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VelleRa
{
    class ThreadSafeResponseList : IDisposable
    {
        private List<TKeypadResponse> FList;

        private void Put(int index, TKeypadResponse item)
        {
            Monitor.Enter(FList);

            try
            {
                FList.Insert(index, item);
            }
            finally
            {
                Monitor.Exit(FList);
            }
        }

        public ThreadSafeResponseList()
        {
            FList = new List<TKeypadResponse>();
        }

        private void DisposePriv()
        {
            Monitor.Enter(FList);
            try
            {
                if (FList.Count > 0)
                {
                    FList.Clear();
                }
            }
            finally
            {
                Monitor.Exit(FList);
            }
        }

        /// <summary>
        /// Removes and returns the first item, or null when the list is empty. Both steps happen
        /// under one lock, so two consumers never receive the same response.
        /// </summary>
        public TKeypadResponse Get()
        {
            TKeypadResponse result;
            Monitor.Enter(FList);

            try
            {
                TKeypadResponse item = null;
                if (FList.Count > 0)
                {
                    item = FList[0];
                    FList.RemoveAt(0);
                }
                result = item;
            }
            finally
            {
                Monitor.Exit(FList);
            }
            return result;
        }

        /// <summary>
        /// Returns the first item without removing it. On an empty list the indexer throws
        /// ArgumentOutOfRangeException, and the finally block still releases the lock.
        /// </summary>
        public TKeypadResponse ReadNext()
        {
            TKeypadResponse result;
            Monitor.Enter(FList);

            try
            {
                result = FList[0];
            }
            finally
            {
                Monitor.Exit(FList);
            }
            return result;
        }

        public void Add(TKeypadResponse item)
        {
            Monitor.Enter(FList);

            try
            {
                FList.Add(item);
            }
            finally
            {
                Monitor.Exit(FList);
            }
        }

        public void Clear()
        {
            Monitor.Enter(FList);

            try
            {
                FList.Clear();
            }
            finally
            {
                Monitor.Exit(FList);
            }
        }

        /// <summary>
        /// Each LockList call must be matched by an UnlockList call on the same thread;
        /// Monitor.Exit from a thread that does not hold the lock throws
        /// SynchronizationLockException.
        /// </summary>
        public void LockList()
        {
            Monitor.Enter(FList);
        }

        /// <summary>
        /// An index at or beyond Count is ignored.
        /// </summary>
        public void Delete(int index)
        {
            Monitor.Enter(FList);
            try
            {
                if (FList.Count > index)
                {
                    FList.RemoveAt(index);
                }
            }
            finally
            {
                Monitor.Exit(FList);
            }
        }

        public void UnlockList()
        {
            Monitor.Exit(FList);
        }

        /// <summary>
        /// Returns null for an index at or past Count. The early return inside try still runs the
        /// finally block, so the lock is always released.
        /// </summary>
        public TKeypadResponse Read(int index)
        {
            Monitor.Enter(FList);
            try
            {
                if (index < this.FList.Count)
                {
                    return FList[index];
                }
            }
            finally
            {
                Monitor.Exit(FList);
            }
            return null;
        }

        /// <summary>
        /// The count can be out of date as soon as the lock is released; wrap Count and Read in
        /// LockList and UnlockList when their results must agree.
        /// </summary>
        public int Count()
        {
            int result=0;
            Monitor.Enter(FList);
            try
            {
                result = FList.Count;
            }
            finally
            {
                Monitor.Exit(FList);
            }
            return result;
        }

        #region IDisposable Members

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
                DisposePriv();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
