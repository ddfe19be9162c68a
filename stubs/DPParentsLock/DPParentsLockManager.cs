// Stand-in for the DPParentsLock plugin's parental gate: the gate's question is not drawn and no
// player can answer it. Show opens the gate and waits; Close fails it, and only a test's own call to
// Answer, in an adult's place, can pass it.
using System;
using UnityEngine;

namespace DPParentsLock
{
    public class DPParentsLockManager : MonoBehaviour
    {
        private static Action<bool> onLockFinished;

        static DPParentsLockManager()
        {
            EngineHost.Resetting += () =>
            {
                IsActiveAndVisible = false;
                onLockFinished = null;
            };
        }

        public static bool IsActiveAndVisible { get; private set; }

        /// <summary>
        /// A gate still open fails first. The two display options change nothing here.
        /// </summary>
        public static void Show(Action<bool> onFinished, bool showCloseButton, bool isLandscape)
        {
            Close();
            onLockFinished = onFinished;
            IsActiveAndVisible = true;
        }

        public static void Close()
        {
            Finish(false);
        }

        /// <summary>
        /// For tests only: the answer an adult gives to the open gate.
        /// </summary>
        public static void Answer(bool correct)
        {
            Finish(correct);
        }

        private static void Finish(bool passed)
        {
            if (!IsActiveAndVisible)
            {
                return;
            }

            IsActiveAndVisible = false;
            Action<bool> onFinished = onLockFinished;
            onLockFinished = null;
            onFinished?.Invoke(passed);
        }
    }
}
