using System;
using System.Threading;
using Xunit;

// The report monitor, the pipe and the Engine share files and static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Wait
    {
        /// <summary>Polls the condition until it holds; fails the test after the timeout.</summary>
        public static void Until(Func<bool> Condition, string What, int TimeOutInMilliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(TimeOutInMilliseconds);
            while (!Condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + What);
                Thread.Sleep(20);
            }
        }
    }
}
