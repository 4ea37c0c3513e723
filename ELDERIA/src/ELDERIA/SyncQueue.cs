using System.Collections.Generic;
using System.Threading;

namespace ELDERIA
{
    /// <summary>
    /// A first-in first-out queue shared between threads: WaitNext and Dequeue block until an item
    /// is there. The capacity is the initial size only; Enqueue never blocks.
    /// </summary>
    public class SyncQueue<T>
    {
        private readonly Queue<T> _queue;

        public SyncQueue(int capacity)
        {
            _queue = new Queue<T>(capacity);
        }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                Monitor.PulseAll(_queue);
            }
        }

        public T Dequeue()
        {
            lock (_queue)
            {
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }

                return _queue.Dequeue();
            }
        }

        /// <summary>
        /// Returns once the queue holds an item, leaving it there.
        /// </summary>
        public void WaitNext()
        {
            lock (_queue)
            {
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }
            }
        }
    }
}
