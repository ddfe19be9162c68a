using System;
using System.Collections.Generic;
using System.Threading;

namespace DRATEREX.Base
{
    /// <summary>
    /// Runs work on a worker thread and hands actions back to the main thread, where DPBase runs
    /// them in its next Update.
    /// </summary>
    public static class DPBaseThreadManager
    {
        private static readonly Queue<Action> mainThreadActions = new Queue<Action>();

        /// <summary>
        /// Call from the main thread: DPBase is created here if needed, since a worker thread
        /// can't create it.
        /// </summary>
        public static void RunAsync(Action action)
        {
            _ = DPBase.Instance;
            ThreadPool.QueueUserWorkItem(_ => action());
        }

        public static void QueueOnMainThread(Action action)
        {
            lock (mainThreadActions)
            {
                mainThreadActions.Enqueue(action);
            }
        }

        internal static void RunQueuedActions()
        {
            while (true)
            {
                Action action;
                lock (mainThreadActions)
                {
                    if (mainThreadActions.Count == 0)
                    {
                        return;
                    }

                    action = mainThreadActions.Dequeue();
                }

                action();
            }
        }
    }
}
