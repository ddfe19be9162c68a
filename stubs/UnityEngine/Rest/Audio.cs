// Stand-in for Unity's AudioListener and UnityEngine.Audio's AudioMixerSnapshot: no sound is played; a snapshot
// transition makes the snapshot current, kept for the host and tests to read (one mixer).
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
        public static AudioMixerSnapshot Current { get; internal set; }

        public void TransitionTo(float timeToReach) => Current = this;
    }
}
