// Stand-in for Unity's Animator: parameters, triggers and the played state are kept (no controller runs), StringToHash is CRC32 as in Unity.
// A played state whose clip (of the same name) has events raises them as its time passes them, as Unity's animation events do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine {

    public partial class RuntimeAnimatorController : Object {
        protected RuntimeAnimatorController() { }
        internal RuntimeAnimatorController(AnimationClip[] clips) { animationClips = clips; }
        public AnimationClip[] animationClips { get; } = new AnimationClip[0];
    }

    // A clip without curves: it lasts until its last event.
    public sealed partial class AnimationClip : Object {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        public AnimationEvent[] events => m_events.ToArray();
        public float length => m_events.Count == 0 ? 0f : m_events.Max(e => e.time);
        public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
    }

    public sealed partial class AnimationEvent {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    public static partial class EngineHost {
        // The animator controller a scene file would reference: one state per clip, named after it.
        public static RuntimeAnimatorController NewAnimatorController(params AnimationClip[] clips) => new RuntimeAnimatorController(clips);
    }

    public partial struct AnimatorStateInfo {
        internal string m_name;
        internal float m_normalizedTime;
        public int fullPathHash => m_name == null ? 0 : Animator.StringToHash("Base Layer." + m_name);
        public int shortNameHash => m_name == null ? 0 : Animator.StringToHash(m_name);
        public float normalizedTime => m_normalizedTime;
        public bool IsName(string name) => m_name != null && (name == m_name || name == "Base Layer." + m_name);
    }

    public partial class Animator : Behaviour {
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_triggers = new HashSet<int>();
        readonly Dictionary<int, (string state, float time)> m_states = new Dictionary<int, (string, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Triggers stay set until ResetTrigger here, because no transition ever consumes them as
        /// it would in Unity.
        /// </summary>
        public void SetTrigger(string name) { m_triggers.Add(StringToHash(name)); }
        public void ResetTrigger(string name) { m_triggers.Remove(StringToHash(name)); }
        internal bool IsTriggerSet(string name) => m_triggers.Contains(StringToHash(name));

        public void SetBool(string name, bool value) { m_bools[StringToHash(name)] = value; }
        public bool GetBool(string name) => m_bools.TryGetValue(StringToHash(name), out bool v) && v;
        public void SetInteger(string name, int value) { m_ints[StringToHash(name)] = value; }
        public int GetInteger(string name) => m_ints.TryGetValue(StringToHash(name), out int v) ? v : 0;
        public void SetFloat(string name, float value) { m_floats[StringToHash(name)] = value; }
        public float GetFloat(string name) => m_floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) {
            // Layer -1 always lands on layer 0 here, while Unity plays the first state of that
            // name it finds in any layer.
            m_states[layer < 0 ? 0 : layer] = (stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
            m_elapsed[layer < 0 ? 0 : layer] = (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * (Clip(stateName)?.length ?? 0f);
        }

        // The frame's animation update: each state's time moves on; its clip's events passed meanwhile are sent to the object.
        readonly Dictionary<int, float> m_elapsed = new Dictionary<int, float>();
        AnimationClip Clip(string state) => runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == state);
        internal void Advance(float deltaTime) {
            foreach (int layer in m_states.Keys.ToList()) {
                AnimationClip clip = Clip(m_states[layer].state);
                if (clip == null || clip.length <= 0f) continue;
                float before = m_elapsed.TryGetValue(layer, out float e) ? e : 0f, after = before + deltaTime * speed;
                m_elapsed[layer] = after;
                m_states[layer] = (m_states[layer].state, after / clip.length);
                foreach (AnimationEvent evt in clip.events)
                    if (evt.time > before && evt.time <= after && isActiveAndEnabled) gameObject.SendMessage(evt.functionName);
            }
        }

        /// <summary>
        /// A layer that was never played gives an empty info with zero hashes here, while in Unity
        /// the layer reports its state machine's default state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            m_states.TryGetValue(layerIndex, out var s) ? new AnimatorStateInfo { m_name = s.state, m_normalizedTime = s.time } : new AnimatorStateInfo();


        // Unity's hash of a name: the CRC-32 of its UTF-8 bytes.
        static uint[] s_crcTable;
        public static int StringToHash(string name) {
            if (s_crcTable == null) {
                var t = new uint[256];
                for (uint i = 0; i < 256; i++) {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[i] = c;
                }
                s_crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }
    }
}
