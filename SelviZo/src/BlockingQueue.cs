using VELLENOCommon;
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

// this class is created to allow a very easy way to enqueue data an dequeue it without losing the datasets in
// a secure way
namespace SelviZo
{
    /// <summary>
    /// Producer/consumer queue: the semaphore count always matches the number of queued items, so
    /// Dequeue blocks until an item exists.
    /// </summary>
    public class BlockingQueue<T> : IDisposable
    {
        private Queue<T> _queue = new Queue<T> ();
        private Semaphore _semaphore = new Semaphore (0, int.MaxValue);

        public void Enqueue (T data)
        {
            if (data == null) {
                throw new ArgumentNullException ("data");
            }

            lock (_queue) {
                _queue.Enqueue (data);
            }
            // Released after the item is enqueued, so a woken consumer always finds something to
            // dequeue.
            _semaphore.Release ();
        }

        public int Count {
            get { lock (_queue) { return _queue.Count; } }
        }


        public T Dequeue ()
        {
            // Wait outside the lock, otherwise a blocked consumer would hold the lock and no
            // producer could ever enqueue.
            _semaphore.WaitOne ();

            lock (_queue) {
                return _queue.Dequeue ();
            }
        }

        void IDisposable.Dispose ()
        {
            if (_semaphore != null) {
                _semaphore.Close ();
                _semaphore = null;
            }
        }
    }
}
