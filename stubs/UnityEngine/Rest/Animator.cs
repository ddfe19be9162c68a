// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimatorStateInfo, StateMachineBehaviour and
// AnimationEvent: parameters and the current state of each layer are kept; no state machine runs, so no transition
// is taken, no clip moves anything and no state machine behaviour is called. Animation events are sent by the host
// as messages carrying an AnimationEvent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";

        public int nameHash { get { return Animator.StringToHash(name); } }

        public AnimatorControllerParameterType type { get; set; }

        public float defaultFloat { get; set; }

        public int defaultInt { get; set; }

        public bool defaultBool { get; set; }
    }

    // What the controller asset holds, as the host builds it: its parameters, its layer names and its states by full
    // path ("Base Layer.Idle", "Body.Eat.Catch"); a layer starts in the first of its states.
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerParameter> parameters { get; } = new List<AnimatorControllerParameter>();

        public List<string> layers { get; } = new List<string>();

        public List<string> states { get; } = new List<string>();
    }

    public struct AnimatorStateInfo
    {
        internal string path;

        public int fullPathHash { get { return Animator.StringToHash(path ?? ""); } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; } = "";

        public Object objectReferenceParameter { get; set; }
    }

    public sealed class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, string> current = new Dictionary<int, string>();

        public bool applyRootMotion { get; set; }

        // Setting a controller starts it afresh: parameters at their defaults, each layer in its first state.
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                values.Clear();
                current.Clear();
                if (value == null) return;
                foreach (var p in value.parameters)
                {
                    values[p.nameHash] = p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                        : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultBool ? 1f : 0f;
                }
                for (int layer = 0; layer < value.layers.Count; layer++)
                {
                    var first = value.states.FirstOrDefault(s => s.StartsWith(value.layers[layer] + "."));
                    if (first != null) current[layer] = first;
                }
            }
        }

        public AnimatorControllerParameter[] parameters { get { return controller == null ? new AnimatorControllerParameter[0] : controller.parameters.ToArray(); } }

        // Unity's name hash: the CRC-32 of the name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        float Get(int id) { return values.TryGetValue(id, out float v) ? v : 0f; }

        public float GetFloat(int id) { return Get(id); }

        public float GetFloat(string name) { return Get(StringToHash(name)); }

        public void SetFloat(int id, float value) { values[id] = value; }

        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }

        public int GetInteger(int id) { return (int)Get(id); }

        public int GetInteger(string name) { return (int)Get(StringToHash(name)); }

        public void SetInteger(int id, int value) { values[id] = value; }

        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }

        public bool GetBool(int id) { return Get(id) != 0f; }

        public bool GetBool(string name) { return Get(StringToHash(name)) != 0f; }

        public void SetBool(int id, bool value) { values[id] = value ? 1f : 0f; }

        public void SetBool(string name, bool value) { values[StringToHash(name)] = value ? 1f : 0f; }

        // A trigger stays set, since no transition consumes it.
        public void SetTrigger(int id) { values[id] = 1f; }

        public void SetTrigger(string name) { values[StringToHash(name)] = 1f; }

        // The layer's index in the controller; -1 when it has none of that name.
        public int GetLayerIndex(string layerName) { return controller == null ? -1 : controller.layers.IndexOf(layerName); }

        // The base layer weighs 1 and the others 0 until set, as a new layer in Unity.
        public float GetLayerWeight(int layerIndex) { return layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f; }

        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

        // The controller's state on the layer (any layer for -1) whose full path or short name has this hash.
        string Find(int layer, int stateHash, out int foundLayer)
        {
            foundLayer = -1;
            if (controller == null) return null;
            for (int l = 0; l < controller.layers.Count; l++)
            {
                if (layer >= 0 && l != layer) continue;
                var state = controller.states.FirstOrDefault(s => s.StartsWith(controller.layers[l] + ".")
                    && (StringToHash(s) == stateHash || StringToHash(s.Substring(s.LastIndexOf('.') + 1)) == stateHash));
                if (state != null) { foundLayer = l; return state; }
            }
            return null;
        }

        public bool HasState(int layerIndex, int stateID) { return Find(layerIndex, stateID, out _) != null; }

        // An unknown state leaves the layer where it is, as Unity does after its warning.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var state = Find(layer, stateNameHash, out int found);
            if (state == null) Debug.LogWarning("Animator.Play: State could not be found");
            else current[found] = state;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        // No blending is done: the state is entered at once.
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Play(stateHashName, layer); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            current.TryGetValue(layerIndex, out string path);
            return new AnimatorStateInfo { path = path };
        }
    }
}
