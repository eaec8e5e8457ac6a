// Stand-in for the engine's animation types (UnityEngine.Animator, AnimatorStateInfo,
// AnimatorControllerParameter, StateMachineBehaviour, Animation, AnimationCurve, Keyframe): animators
// keep their parameters and play nothing; curves evaluate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal int fullPathHash;
        internal float normalized;

        public float normalizedTime { get { return normalized; } }

        public bool IsName(string name)
        {
            return fullPathHash == Animator.StringToHash(name);
        }
    }

    // No controller runs, so nothing calls these.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }
    }

    // Holds the parameters and the state set on it; no controller runs, so the state only changes
    // when Play is called.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        int stateHash;

        public float speed { get; set; } = 1f;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
                // no controller here: the parameters are the ones set so far
                foreach (int h in bools.Keys.Concat(ints.Keys).Concat(triggers).Distinct())
                    list.Add(new AnimatorControllerParameter { name = NameOf(h) });
                return list.ToArray();
            }
        }

        string NameOf(int hash)
        {
            string n;
            return names.TryGetValue(hash, out n) ? n : hash.ToString();
        }

        int Hash(string name)
        {
            int h = StringToHash(name);
            names[h] = name;
            return h;
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        /// <summary>
        /// No transition ever consumes a trigger here, so it stays set until ResetTrigger or
        /// Rebind. In Unity, a transition that uses a trigger clears it.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(Hash(name)); }
        public void SetTrigger(int id) { triggers.Add(id); }
        public void ResetTrigger(string name) { triggers.Remove(Hash(name)); }
        public void SetBool(string name, bool value) { bools[Hash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { bool b; return bools.TryGetValue(Hash(name), out b) && b; }
        public void SetInteger(string name, int value) { ints[Hash(name)] = value; }
        public int GetInteger(string name) { int i; return ints.TryGetValue(Hash(name), out i) ? i : 0; }

        public void Play(string stateName) { Play(Hash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(Hash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(Hash(stateName), layer, normalizedTime); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            stateHash = stateNameHash;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        float stateTime;

        /// <summary>
        /// layerIndex is ignored, as is the layer given to Play. One state is shared by all layers,
        /// unlike Unity, which keeps a state per layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { fullPathHash = stateHash, normalized = stateTime };
        }

        /// <summary>
        /// This does nothing here. Unity's StopPlayback leaves the animator's playback mode.
        /// </summary>
        public void StopPlayback()
        {
        }

        public void Rebind()
        {
            bools.Clear();
            ints.Clear();
            triggers.Clear();
            stateHash = 0;
            stateTime = 0f;
        }

        // The state machine behaviour of that type (one per animator here, made on first ask).
        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            // This never returns null. Unity gives null when the controller holds no behaviour of
            // that type.
            T b = behaviours.OfType<T>().FirstOrDefault();
            if (b == null)
            {
                b = ScriptableObject.CreateInstance<T>();
                behaviours.Add(b);
            }
            return b;
        }
    }

    public sealed class Animation : Behaviour
    {
        // Nothing is animated; the clip counts as started.
        public bool Play()
        {
            return true;
        }
    }

    [Serializable]
    internal struct Keyframe
    {
        internal float time;
        internal float value;
        internal float inTangent;
        internal float outTangent;

        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // A curve through keyframes, evaluated as the engine does (cubic Hermite between keys, clamped
    // outside them).
    [Serializable]
    public class AnimationCurve
    {
        internal Keyframe[] keys = new Keyframe[0];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            AnimationCurve c = new AnimationCurve();
            if (timeStart == timeEnd)
            {
                c.keys = new[] { new Keyframe(timeStart, valueStart, 0f, 0f) };
                return c;
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            c.keys = new[] { new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f) };
            return c;
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (keys.Length == 1 || time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt;
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f;
                float h10 = t3 - 2f * t2 + t;
                float h01 = -2f * t3 + 3f * t2;
                float h11 = t3 - t2;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return last.value;
        }
    }
}
