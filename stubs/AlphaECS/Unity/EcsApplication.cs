// Stand-in for AlphaECS.Unity's EcsApplication: tells whether the application is quitting, from the
// engine host.
using UnityEngine;

namespace AlphaECS.Unity
{
    public static class EcsApplication
    {
        public static bool IsQuitting => EngineHost.QuitRequested;
    }
}
