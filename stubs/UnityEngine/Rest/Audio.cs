// Stand-in for Unity's AudioListener and UnityEngine.Audio's AudioMixerSnapshot: no sound is played; a snapshot
// transition only drives the speaker, so it does nothing.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
