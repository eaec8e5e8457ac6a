// Stand-in for the engine's animation types (UnityEngine.Animator, AnimatorStateInfo,
// AnimatorControllerParameter, StateMachineBehaviour, Animation, AnimationCurve, Keyframe): animators
// keep their parameters and play nothing; curves evaluate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int fullPathHash;
        internal float normalized;

        public int fullPathHashValue { get { return fullPathHash; } }
        public float normalizedTime { get { return normalized; } }
        public float length { get { return 0f; } }
        public bool loop { get { return false; } }

        public bool IsName(string name)
        {
            return fullPathHash == Animator.StringToHash(name);
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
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
                foreach (int h in bools.Keys) list.Add(new AnimatorControllerParameter { name = NameOf(h), type = AnimatorControllerParameterType.Bool });
                foreach (int h in ints.Keys) list.Add(new AnimatorControllerParameter { name = NameOf(h), type = AnimatorControllerParameterType.Int });
                foreach (int h in triggers) list.Add(new AnimatorControllerParameter { name = NameOf(h), type = AnimatorControllerParameterType.Trigger });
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

        public void SetTrigger(string name) { triggers.Add(Hash(name)); }
        public void SetTrigger(int id) { triggers.Add(id); }
        public void ResetTrigger(string name) { triggers.Remove(Hash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }
        public void SetBool(string name, bool value) { bools[Hash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { bool b; return bools.TryGetValue(Hash(name), out b) && b; }
        public bool GetBool(int id) { bool b; return bools.TryGetValue(id, out b) && b; }
        public void SetInteger(string name, int value) { ints[Hash(name)] = value; }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { int i; return ints.TryGetValue(Hash(name), out i) ? i : 0; }
        public int GetInteger(int id) { int i; return ints.TryGetValue(id, out i) ? i : 0; }

        public void Play(string stateName) { Play(Hash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(Hash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(Hash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            stateHash = stateNameHash;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        float stateTime;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { fullPathHash = stateHash, normalized = stateTime };
        }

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
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public bool Play(string animation)
        {
            isPlaying = true;
            return true;
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    // A curve through keyframes, evaluated as the engine does (cubic Hermite between keys, clamped
    // outside them).
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length
        {
            get { return keys.Length; }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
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
