/*
 * Static helpers check touch count, reorder a GameObject's descendants and compare dotted version
 * strings. CPInvokeHelper runs delayed callbacks as coroutines on one lazily created hidden
 * GameObject and keeps each started coroutine in a static list. That list is the handle set that
 * CancelInvoke removes from and that OnDestroy stops in full. Destroying the helper object also
 * clears the instance, so the next Invoke or CancelInvoke builds a fresh object and list.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace DRATEREX.CrossPromotion
{
    public static class CPHelper
    {
        /// <summary>
        /// Gives true for zero touches as well as one; only two or more touches give false.
        /// </summary>
        public static bool SingleInputCheck()
        {
            // Is user touching only one finger?
            if (Input.touchCount > 1)
            {
                return false;
            }
            return true;
        }

        public static void SortChildren(this GameObject gameObject)
        {
            // Includes inactive objects and descendants at every depth, plus the root's own
            // Transform.
            Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);

            // Active objects come first, then higher local z first; the root is filtered out so it
            // is never re-indexed.
            var sortedChildren = children.OrderByDescending(child => child.gameObject.activeInHierarchy).ThenByDescending(child => child.localPosition.z).Where(child => child != gameObject.transform);

            // The query is lazy and is re-evaluated by Count and ElementAt on each pass, but the
            // sort keys do not change in the loop, so each pass sees the same order.
            for (int i = 0; i < sortedChildren.Count(); i++)
            {
                // The index is the position in the sorted list of all descendants, applied within
                // each object's own parent.
                sortedChildren.ElementAt(i).SetSiblingIndex(i);
            }
        }

        private static Touch lastTouch;

        /// <summary>
        /// True when currentVersion is at least targetVersion, compared part by part over the
        /// parts of targetVersion, a missing current part counting as 0. For target "10.3" and
        /// current "10.3.1" only "10.3" is compared, so
        /// the result is true. For target "10.0" and current "9.9" the first part decides false. A
        /// null string or a non-numeric part is logged and gives false.
        /// </summary>
        public static bool VersionChecker(string targetVersion, string currentVersion)
        {
            // Stays false if the loop never sets it; an empty target splits to one empty part,
            // which fails to parse and ends in the catch.
            bool isSupported = false;

            try
            {
                string[] targetVersions = targetVersion.Split('.');
                string[] currentVersions = currentVersion.Split('.');

                int minVersionLength = targetVersions.Length;

                for (int i = 0; i < minVersionLength; i++)
                {
                    // For target "10.3" and current "10", the second current part counts as 0, so
                    // 0 < 3 gives false.
                    int currentPart = i < currentVersions.Length ? int.Parse(currentVersions[i]) : 0;
                    int targetPart = int.Parse(targetVersions[i]);

                    if (currentPart > targetPart)
                    {
                        isSupported = true;
                        break;
                    }
                    else if (currentPart == targetPart)
                    {
                        // Equal parts keep the result true but go on to the next part, so the
                        // first differing part decides.
                        isSupported = true;
                    }
                    else
                    {
                        isSupported = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception when check device os version {currentVersion}\n{ex}");
                isSupported = false;
            }

            return isSupported;
        }
    }

    /// <summary>
    /// Lives on its own GameObject, so coroutines it starts are stopped when that object is
    /// destroyed.
    /// </summary>
    public class CPInvokeHelper : MonoBehaviour
    {
        #region Auto-Destroy-Invoke

        /// <summary>
        /// Creating the instance also creates a new invokes list, so the list is never null once
        /// any public call has gone through here.
        /// </summary>
        private static CPInvokeHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject gameObject = new GameObject("CPInvokeHelper");
                    _instance = gameObject.AddComponent<CPInvokeHelper>();
                    invokes = new System.Collections.Generic.List<IEnumerator>();
                }

                return _instance;
            }
        }
        private void OnDestroy()
        {
            // Runs before the instance is cleared, because CancelInvoke goes through Instance;
            // clearing first would build a new helper while this one is being destroyed.
            CleanInvokes();
            _instance = null;
        }

        static System.Collections.Generic.List<IEnumerator> invokes;
        private static void CleanInvokes()
        {
            if (invokes != null)
            {
                // Walks backwards because each cancel removes its entry from the list.
                for (int i = invokes.Count - 1; i >= 0; i--)
                {
                    CancelInvoke(invokes[i]);
                }

                invokes.Clear();
            }
        }

        private static CPInvokeHelper _instance;

        /// <summary>
        /// The returned IEnumerator is the handle to pass to CancelInvoke.
        /// </summary>
        public static IEnumerator Invoke(Action method, float waitingTime)
        {
            return Instance.LocalInvoke(method, waitingTime);
        }

        public static IEnumerator Invoke<T>(Action<T> method, T parameter, float waitingTime)
        {
            return Instance.LocalInvoke<T>(method, parameter, waitingTime);
        }

        private IEnumerator LocalInvoke(Action method, float waitingTime)
        {
            // The same IEnumerator object is started and stored, which lets StopCoroutine and
            // List.Remove match it later.
            var coroutine = ExecuteMethodAfterSeconds(method, waitingTime);
            StartCoroutine(coroutine);
            invokes.Add(coroutine);

            return coroutine;
        }
        private IEnumerator LocalInvoke<T>(Action<T> method, T parameter, float waitingTime)
        {
            var coroutine = ExecuteMethodAfterSeconds(method, parameter, waitingTime);
            StartCoroutine(coroutine);
            invokes.Add(coroutine);

            return coroutine;
        }

        private IEnumerator ExecuteMethodAfterSeconds(Action method, float waitingTime)
        {
            yield return new WaitForSeconds(waitingTime);
            // Never runs if the helper is destroyed or the coroutine cancelled before the wait
            // ends.
            method();
        }
        private IEnumerator ExecuteMethodAfterSeconds<T>(Action<T> method, T parameter, float waitingTime)
        {
            yield return new WaitForSeconds(waitingTime);
            method(parameter);
        }

        public static void CancelInvoke(IEnumerator invoke)
        {
            // A null handle is ignored; if no helper exists, this call creates one first.
            Instance.LocalCancelInvoke(invoke);
        }

        private void LocalCancelInvoke(IEnumerator invoke)
        {
            if (invoke != null)
            {
                StopCoroutine(invoke);
                invokes.Remove(invoke);
            }
        }

        #endregion
        // invoker is a better method then executing coroutine in game manager
        // since onDestroy method and cancel invoke
        public static IEnumerator DelayRun(Action action, float delayTime)
        {
            // Only a coroutine body: nothing here starts or tracks it, so the caller must start
            // it, and the helper's OnDestroy does not stop it.
            yield return new WaitForSeconds(delayTime);
            action();
        }
    }
}
