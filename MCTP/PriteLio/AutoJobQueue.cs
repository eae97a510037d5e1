using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PriteLio
{
    /// <summary>Hands each enqueued item, in order, to the job on one background worker.</summary>
    public class AutoJobQueue<T> : IDisposable
    {
        private readonly Queue<T> _items = new Queue<T>();
        private readonly Action<T> _job;
        private bool _disposed;

        public AutoJobQueue(Action<T> job)
        {
            _job = job;
            // An exception thrown by the job ends the worker, and the items after it are not run.
            Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
        }

        /// <summary>After Dispose the item is dropped.</summary>
        public void Enqueue(T item)
        {
            lock (_items)
            {
                if (_disposed)
                    return;
                _items.Enqueue(item);
                Monitor.Pulse(_items);
            }
        }

        private void Work()
        {
            while (true)
            {
                T item;
                lock (_items)
                {
                    while (_items.Count == 0 && !_disposed)
                        Monitor.Wait(_items);
                    if (_items.Count == 0)
                        return;
                    item = _items.Dequeue();
                }
                _job(item);
            }
        }

        /// <summary>Takes no more items; the worker ends once the queued ones are done.</summary>
        public void Dispose()
        {
            lock (_items)
            {
                _disposed = true;
                Monitor.Pulse(_items);
            }
        }
    }
}
