// Stand-in for the maker's backend server (the cross-promotion server that serves the modules'
// data and images): no server is reachable and nothing is sent. A request answers only what a
// test registered for its key or address; any other request fails as "not reachable".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DPBackend
{
    public static class BackendServer
    {
        private static readonly Dictionary<string, byte[]> contents = new Dictionary<string, byte[]>();

        static BackendServer()
        {
            EngineHost.Resetting += contents.Clear;
        }

        public static void Request(string keyOrUrl, Action<byte[]> onLoaded, Action<string> onFailed)
        {
            byte[] content;
            if (contents.TryGetValue(keyOrUrl, out content))
            {
                onLoaded(content);
            }
            else
            {
                onFailed("The backend server is not reachable.");
            }
        }

        /// <summary>
        /// For tests only: what the server answers for the key or address.
        /// </summary>
        public static void Register(string keyOrUrl, byte[] content)
        {
            contents[keyOrUrl] = content;
        }
    }
}
