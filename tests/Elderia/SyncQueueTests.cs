/*
 * Checks that a consumer thread blocks in SyncQueue.WaitNext while the queue is empty, then takes
 * the items with Dequeue in the order they were enqueued.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ELDERIA;
using Xunit;

namespace Nornevik.Tests.Elderia
{
    public class SyncQueueTests
    {
        [Fact]
        public void ConsumerWaitsForEventsAndTakesThemInOrder()
        {
            var queue = new SyncQueue<int>(2);
            var taken = new List<int>();

            // The state machine's loop: WaitNext, then Dequeue.
            Task consumer = Task.Run(() =>
            {
                for (int i = 0; i < 5; i++)
                {
                    queue.WaitNext();
                    taken.Add(queue.Dequeue());
                }
            });

            // After the 200 ms pause the consumer must still be waiting on the empty queue, with
            // nothing taken.
            Thread.Sleep(200);
            Assert.False(consumer.IsCompleted);
            Assert.Empty(taken);

            for (int i = 1; i <= 5; i++)
            {
                queue.Enqueue(i);
            }

            // If the consumer misses a wake-up, the five-second wait fails the test rather than
            // hangs.
            Assert.True(consumer.Wait(5000));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, taken);
        }
    }
}
