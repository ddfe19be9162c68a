/*
 * Writes starter messages to the Unity log with a "[DPStarter] " prefix. Errors go to the error
 * log.
 */
using UnityEngine;

namespace DRATEREX.Starter2.Core
{
    public static class DPStarterLogHelper
    {
        private const string Prefix = "[DPStarter] ";

        public static void Log(string message)
        {
            Debug.Log(Prefix + message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(Prefix + message);
        }
    }
}
