// Stands in for the engine's UnityEngine.Audio mixer types: a mixer keeps the exposed values set on
// it, a snapshot remembers being the one transitioned to, a group is where sources send their sound.
// Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter; true as the value is kept.</summary>
        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>The snapshot last transitioned to.</summary>
        internal static AudioMixerSnapshot Current { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            Current = this;
        }
    }
}

namespace UnityEngine
{
    public sealed partial class AudioSource
    {
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
    }
}
