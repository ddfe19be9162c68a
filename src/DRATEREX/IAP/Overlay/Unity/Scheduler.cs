/*
 * Runs delayed callbacks as DPBaseTask coroutines and returns an integer ID for each request, so a
 * caller can cancel the request with Stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DRATEREX.Base;
using JetBrains.Annotations;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    [UsedImplicitly]
    public class Scheduler : IScheduler
    {
        private int _counter = int.MinValue;
        private readonly Dictionary<int, DPBaseTask> _tasks = new Dictionary<int, DPBaseTask>();

        public int WaitSeconds(float seconds, Action onTimeOver)
        {
            // IDs count up from int.MinValue + 1. Reaching int.MaxValue wraps the counter back to
            // int.MinValue.
            _counter++;
            if (_counter == int.MaxValue)
            {
                _counter = int.MinValue;
            }
            _tasks.Add(_counter, new DPBaseTask(Wait(seconds, onTimeOver), true));

            return _counter;
        }

        private static IEnumerator Wait(float seconds, Action onTimeOver)
        {
            yield return new WaitForSeconds(seconds);
            onTimeOver();
        }

        /// <summary>
        /// Stopping cancels the coroutine before dropping its entry. Unknown or already-stopped IDs
        /// are ignored.
        /// </summary>
        public void Stop(int id)
        {
            if (_tasks.ContainsKey(id))
            {
                _tasks[id].Stop();
                _tasks.Remove(id);
            }
        }
    }
}
