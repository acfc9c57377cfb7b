using System;
using System.Threading;

namespace PeerMediaManager.Tests
{
    static class Wait
    {
        /// <summary>
        /// Polls the condition until it holds or the time is up; false when it never held.
        /// </summary>
        public static bool For(Func<bool> condition, int milliseconds)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
