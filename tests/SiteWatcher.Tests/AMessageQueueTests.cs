/*
 * Checks that AMessageQueue hands every enqueued item to OnMessageArrive exactly once and in
 * enqueue order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace SiteWatcher.Tests
{
    public class AMessageQueueTests
    {
        [Fact]
        public void EveryItemArrivesOnceInOrder()
        {
            var arrived = new List<int>();
            var queue = new AMessageQueue();
            queue.OnMessageArrive += (sender, message) => { lock (arrived) arrived.Add((int)message); };
            for (int i = 0; i < 500; i++) queue.Enqueue(i);
            // Polls up to 100 times at 50 ms, about 5 seconds, because delivery may finish after
            // Enqueue has returned.
            for (int wait = 0; wait < 100 && arrived.Count < 500; wait++) Thread.Sleep(50);
            lock (arrived) Assert.Equal(Enumerable.Range(0, 500), arrived);
        }
    }
}
