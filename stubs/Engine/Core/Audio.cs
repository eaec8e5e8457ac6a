// Stand-in for the engine's sound types (UnityEngine.AudioSource, AudioClip): they keep what is set on
// them and play nothing. AudioSource is partial: its mixer-group member lives with UnityEngine.Audio.
namespace UnityEngine
{
    public sealed partial class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        // Nothing is heard; a looping source keeps playing until stopped, a single one ends at once.
        public bool isPlaying
        {
            get { return playing && clip != null && isActiveAndEnabled && loop; }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }
}
