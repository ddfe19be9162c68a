// Stand-in for the Fabric audio library (namespace Fabric): events and parameters are posted to the EventManager and
// make no sound. The names of the events set up for the game are kept in EventNames (the host fills it; 0 is none);
// which events are playing and the parameters set on them are kept for the host and tests to read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
    public enum EventAction { PlaySound, StopSound, FadeIn, FadeOut, AddPreset, RemovePreset, ResetDynamicMixer }

    public class EventManager : MonoBehaviour
    {
        static EventManager instance;

        public List<string> EventNames = new List<string> { "" };

        // The one in the scene, else one made for the session.
        public static EventManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("EventManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<EventManager>();
                }
                return instance;
            }
        }

        void Awake()
        {
            if (instance == null) instance = this;
        }

        public int FindEventNameIndexByName(string eventName) => Math.Max(0, EventNames.IndexOf(eventName));

        public readonly HashSet<string> Playing = new HashSet<string>();
        public readonly Dictionary<(string eventName, string parameterName), float> Parameters = new Dictionary<(string, string), float>();

        public void PostEvent(string eventName, EventAction eventAction = EventAction.PlaySound, object parameter = null)
        {
            if (eventAction == EventAction.PlaySound || eventAction == EventAction.FadeIn) Playing.Add(eventName);
            else if (eventAction == EventAction.StopSound || eventAction == EventAction.FadeOut) Playing.Remove(eventName);
        }

        public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject = null) => Parameters[(eventName, parameterName)] = value;
    }

    public class EventListComponent : MonoBehaviour { }
}
