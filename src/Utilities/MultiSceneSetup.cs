/*
 * Asset holding a reorderable array of scene entries, each with a scene path and flags for whether
 * it is loaded and active.
 */
using UnityEngine;
using System;


public class MultiSceneSetup : ScriptableObject
{
    [SubjectNerd.Utilities.Reorderable]
    public Utilities.SceneSetup[] Setups;
}

namespace Utilities
{
    [Serializable]
    public class SceneSetup
    {
        public bool isActive;
        public bool isLoaded;
        public string path;
    }
}
