/*
 * Plays the game's music and sound effects through an AudioMixer from a single registered
 * instance. Awake stores the instance and indexes the child AudioSources under "Sounds" by child
 * name. Static methods forward to that instance and mostly do nothing when none exists. Music
 * changes by transitioning mixer snapshots over one beat at _bpm while dedicated sources play
 * home, battle, boss and arena tracks. Sound effects pick a random source registered under a name,
 * and can be delayed, looped under a timeout guard, limited to once per screen, or followed by a
 * return to home music. ShowingScreen runs on each screen change: it resets the once-per-screen
 * list, switches music and plays entrance sounds. The splash blocks music changes for its
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Tornelia.Stone;

namespace Questland
{
    public class Audio : MonoBehaviour
    {
        /// <summary>
        /// These are the exposed mixer parameter names passed to AudioMixer.SetFloat; they must
        /// match the mixer asset for volume changes to apply.
        /// </summary>
        private const string MUSIC_VOLUME = "musicVolume";
        private const string SOUNDS_VOLUME = "soundsVolume";
        private const string SOUNDS_CHILD_NAME = "Sounds";
        /// <summary>
        /// Used as the timeout, in seconds, for a looping sound when the caller passes a timeout of
        /// 0 or less.
        /// </summary>
        private const float LOOP_TIME_OUT = 15f;

        [Space(10f)]
        [Header("Settings")]
        [Space(10f)]
        [SerializeField] private AudioMixer _audioMixer;
        [SerializeField] private AudioMixerGroup _soundGroup;

        [Space(10f)]
        [Header("Music")]
        [Space(10f)]
        [SerializeField] private float _bpm = 128f;
        [SerializeField] private AudioMixerSnapshot _silent;
        [SerializeField] private AudioMixerSnapshot _homeMusic;
        [SerializeField] private AudioMixerSnapshot _battleMusic;
        [SerializeField] private AudioMixerSnapshot _battleBossMusic;
        [SerializeField] private AudioMixerSnapshot _arenaMusic;
        [SerializeField] private AudioMixerSnapshot _soundOnly;
        [SerializeField] private float _splashDuration = 5f;

        [SerializeField] private AudioSource _homeMusicSource;
        [SerializeField] private AudioSource _battleMusicSource;
        [SerializeField] private AudioSource _battleBossMusicSource;
        [SerializeField] private AudioSource _arenaMusicSource;

        [Space(10f)]
        private Dictionary<string, AudioSource[]> _sounds;
        private float _transitionIn;
        /// <summary>
        /// Seconds per beat, 60 / _bpm. At 128 BPM that is 0.46875 s, which is also the snapshot
        /// transition time.
        /// </summary>
        private float _quarterNote;
        /// <summary>
        /// Set by Awake, so the most recently awakened Audio becomes the target of every static
        /// call.
        /// </summary>
        private static Audio _instance;
        private bool _spashIsPlaying = false;
        private bool _splashAlreadyPlayed = false;


        /// <summary>
        /// Names played with oncePerScreen since the last ShowingScreen; a name is listed here once
        /// and cleared on each screen change.
        /// </summary>
        private readonly List<string> _soundsOnePerScreen = new List<string>();

        protected void Awake()
        {
            _instance = this;

            _sounds = new Dictionary<string, AudioSource[]>();
            FindAudioSources(SOUNDS_CHILD_NAME, _sounds);
        }

        private void FindAudioSources(string childName, Dictionary<string, AudioSource[]> storage)
        {
            Transform child = transform.Find(childName);
            if (child == null)
            {
                Log.Message(MessageType.Warning, "cannot find audio sources parent: ", childName);
                return;
            }

            // A child with the same name as an earlier one replaces its entry. A child with no
            // AudioSource stores an empty array, which PlaySound treats as not found.
            foreach (Transform childOfChild in child)
            {
                AudioSource[] sources = childOfChild.GetComponents<AudioSource>();
                if (sources != null)
                    storage[childOfChild.name] = sources;
            }
        }

        protected void OnDestory()
        {
            // Clears the static reference only if it still points at this object, so a newer
            // instance stays registered.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        protected void Start()
        {
            _quarterNote = 60f / _bpm;
            _transitionIn = _quarterNote;
            // Applies the stored volume settings once the mixer is available; values come from the
            // saved settings, not the mixer asset.
            SetSoundsMixerVolume(CrossRegionSettings.SoundVolume.Get());
            SetMusicMixerVolume(CrossRegionSettings.MusicVolume.Get());
        }

        public static void PlaySplashScreen()
        {
            if (_instance == null || _instance._spashIsPlaying)
            {
                return;
            }

            // The splash plays at most once per instance, even after it finishes.
            if (_instance._splashAlreadyPlayed)
            {
                return;
            }

            _instance._homeMusicSource.Stop();
            _instance._splashAlreadyPlayed = true;
            _instance._spashIsPlaying = true;
            PlaySound("splash");
            // After _splashDuration seconds the splash flag is cleared and music is restored for
            // whichever screen is current at that moment.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(_instance._splashDuration, () =>
            {
                _instance._spashIsPlaying = false;
                _instance.ChangeMusicToScreen(GameMaster.Switcher.CurrentScreen);
            }));
        }

        private void PlayMusic(AudioMixerSnapshot music)
        {
            // Reapplies the stored music volume before each transition, in case another call left
            // the mixer at a different level.
            SetMusicMixerVolume(CrossRegionSettings.MusicVolume.Get());
            music.TransitionTo(_transitionIn);
        }

        public void ChangeMusicToScreen(SceneSwitcher.GameplayScreen screen)
        {
            if (_spashIsPlaying)
            {
                return;
            }
            // Intro stops every music source and the splash, ChestOpening fades to the sound-only
            // snapshot, and any other screen plays home music.
            switch (screen)
            {
                case SceneSwitcher.GameplayScreen.Intro:
                    StopSound("splash");
                    DisableBattleMusic();
                    DisableArenaMusic();
                    _homeMusicSource.Stop();
                    break;
                case SceneSwitcher.GameplayScreen.ChestOpening:
                    FadeOutMusic();
                    break;
                default:
                    PlayHomeMusic();
                    break;
            }
        }

        private void PlayHomeMusic()
        {
            DisableBattleMusic();
            // Home music is started only if it is not already playing, so moving between home
            // screens keeps its position instead of restarting it.
            if (!_homeMusicSource.isPlaying)
            {
                _homeMusicSource.Play();
            }

            PlayMusic(_homeMusic);
        }

        private void DisableBattleMusic()
        {
            _battleBossMusicSource.Stop();
            _battleMusicSource.Stop();
        }


        private void DisableArenaMusic()
        {
            _arenaMusicSource.Stop();
        }

        public void PlayEnterScreenSound(SceneSwitcher.GameplayScreen screen, SceneSwitcher.GameplayScreen previousScreen)
        {
            // The sound depends on both the previous and the new screen, and only the pairs listed
            // play anything. For example, going from City to Forge plays enter_forge at once and
            // npc_forge_enter one second later.
            if (previousScreen == SceneSwitcher.GameplayScreen.City)
            {
                switch (screen)
                {
                    case SceneSwitcher.GameplayScreen.Forge:
                        PlaySound("enter_forge");
                        PlaySound("npc_forge_enter", delaySec: 1f);
                        break;
                    case SceneSwitcher.GameplayScreen.Bank:
                    case SceneSwitcher.GameplayScreen.BankNew:
                        PlaySound("enter_bank");
                        PlaySound("npc_bank_enter", delaySec: 1f);
                        break;
                    case SceneSwitcher.GameplayScreen.Tavern:
                        PlaySound("enter_tavern");
                        break;
                    case SceneSwitcher.GameplayScreen.BarberShop:
                        PlaySound("enter_barber");
                        break;
                    default:
                        break;
                }
            }
            else if (previousScreen == SceneSwitcher.GameplayScreen.Marketplace)
            {
                switch (screen)
                {
                    case SceneSwitcher.GameplayScreen.ItemShop:
                    case SceneSwitcher.GameplayScreen.PremiumItemsShop:
                        PlaySound("enter_shop");
                        PlaySound("npc_shop_enter", delaySec: 1f);
                        break;
                    default:
                        break;
                }
            }
            else if (previousScreen == SceneSwitcher.GameplayScreen.World)
            {
                switch (screen)
                {
                    case SceneSwitcher.GameplayScreen.City:
                        PlaySound("enter_city");
                        break;
                    case SceneSwitcher.GameplayScreen.Journey:
                        PlaySound("enter_docks");
                        break;
                    default:
                        break;
                }
            }
        }

        private void SetMusicMixerVolume(float volume)
        {
            _audioMixer.SetFloat(MUSIC_VOLUME, DecibelsFromRange(volume));
        }

        private void SetSoundsMixerVolume(float volume)
        {
            _audioMixer.SetFloat(SOUNDS_VOLUME, DecibelsFromRange(volume));
        }

        private float DecibelsFromRange(float range)
        {
            // Input is clamped to 0..1. Values below 0.01 map to -120 dB; the rest scale linearly,
            // so 1 gives 0 dB, 0.5 gives -30 dB and 0.01 gives -59.4 dB.
            if (range > 1f)
                range = 1f;
            if (range < .0f)
                range = 0f;

            if (Mathf.Abs(range) < 0.01f)
                return -120f;

            return (1f - range) * -60f;
        }

        public static void SetMusicVolume(float volume)
        {
            if (_instance != null)
                _instance.SetMusicMixerVolume(volume);
        }

        public static void SetSoundsVolume(float volume)
        {
            if (_instance != null)
                _instance.SetSoundsMixerVolume(volume);
        }

        public static void ShowingScreen(SceneSwitcher.GameplayScreen screen, SceneSwitcher.GameplayScreen previousScreen)
        {
            if (_instance == null)
                return;

            _instance._soundsOnePerScreen.Clear();
            _instance.ChangeMusicToScreen(screen);
            _instance.PlayEnterScreenSound(screen, previousScreen);
        }

        /// <summary>
        /// Does not stop the home or battle sources; it only transitions the snapshot and starts
        /// the arena source.
        /// </summary>
        private void PlayArenaMusicInternal()
        {
            PlayMusic(_arenaMusic);
            SetMusicMixerVolume(CrossRegionSettings.MusicVolume.Get());
            _arenaMusicSource.Play();
        }

        public static void PlayArenaMusic()
        {
            if (_instance == null)
                return;

            _instance.PlayArenaMusicInternal();
        }

        private void PlayBattleMusicInternal()
        {
            PlayMusic(_battleMusic);
            SetMusicMixerVolume(0f);

            // Both battle sources are stopped before Play, so the battle track restarts from its
            // beginning on every call.
            _battleBossMusicSource.Stop();
            _battleMusicSource.Stop();

            SetMusicMixerVolume(CrossRegionSettings.MusicVolume.Get());

            _battleMusicSource.Play();
        }

        public static void PlayBattleMusic()
        {
            if (_instance == null)
                return;

            _instance.PlayBattleMusicInternal();
        }

        private void PlayBossMusic()
        {
            // Returns while the boss track is playing, so repeated calls do not restart it.
            if (_battleBossMusicSource.isPlaying)
                return;

            _battleBossMusicSource.Stop();
            _battleBossMusicSource.Play();
            PlayMusic(_battleBossMusic);
        }

        public void OnSoundComplete(AudioSource source, Action onComplete)
        {
            // The wait is the clip length measured from this call, not from when playback starts.
            // A sound delayed by 1 s with a 3 s clip fires onComplete at 3 s, while it is still
            // playing.
            float timeToWait = source.clip.length;
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(timeToWait, () =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }, this));
        }

        public void SetTimeOutGuard(AudioSource source, float timeOut)
        {
            // Reuses a guard already on the source's GameObject, so repeated loops reset its
            // timeout rather than adding more components.
            var audioTimeOutGuard = source.GetComponent<AudioTimeOutGuard>();
            if (audioTimeOutGuard == null)
                audioTimeOutGuard = source.gameObject.AddComponent<AudioTimeOutGuard>();
            audioTimeOutGuard.Set(timeOut);
        }

        public void FadeOutMusic()
        {
            PlayMusic(_soundOnly);
        }

        public static void PlayJingle(string name, float delaySec = 0, bool oncePerScreen = false, bool loop = false, bool fadeMusic = false)
        {
            if (_instance == null)
                return;

            // Music is faded to the sound-only snapshot before the jingle. Passing fadeMusic true
            // brings home music back after the clip length.
            _instance.FadeOutMusic();
            PlaySound(name, delaySec, oncePerScreen, loop, fadeMusic);
        }

        public static void PlayBattleBossMusic()
        {
            if (_instance == null)
                return;

            _instance.PlayBossMusic();
        }

        public static void DisableMusic()
        {
            // Stops the sources directly but leaves the current mixer snapshot as it is.
            _instance.DisableBattleMusic();
            _instance._homeMusicSource.Stop();
            _instance.DisableArenaMusic();
        }

        public static void PlayBattleWonMusic()
        {
            if (_instance == null)
                return;

            // Battle sources are stopped so the result sound plays without the battle track.
            _instance.DisableBattleMusic();
            PlaySound("battle_won");
        }

        public static void PlayBattleLostMusic()
        {
            if (_instance == null)
                return;

            _instance.DisableBattleMusic();
            PlaySound("battle_lost");
        }

        public static bool PlaySound(string name, float delaySec = 0f, bool oncePerScreen = false, bool loop = false, bool fadeMusic = false, float timeOut = 0f)
        {
            if (_instance == null || string.IsNullOrEmpty(name))
                return false;

            // The name is recorded before the lookup, so a name that is not found still counts as
            // played for this screen and later calls return false.
            if (oncePerScreen)
            {
                if (_instance._soundsOnePerScreen.Contains(name))
                    return false;

                _instance._soundsOnePerScreen.Add(name);
            }

            AudioSource[] possibleSounds;
            if (_instance._sounds.TryGetValue(name, out possibleSounds) && possibleSounds != null && possibleSounds.Length > 0)
            {
                return PlayRandomSound(possibleSounds, delaySec, loop, fadeMusic, timeOut);
            }
            else
            {
                // A missing sound is logged as an error in the editor and as a warning in builds.
                MessageType type = Application.isEditor ? MessageType.Error : MessageType.Warning;
                Log.Message(type, "cannot find sound: ", name);
            }

            return false;
        }

        public static bool PlaySound(AudioSource source, float delaySec = 0f, bool loop = false, bool fadeMusic = false, float timeOut = 0)
        {
            if (_instance == null || source == null)
                return false;

            if (source.outputAudioMixerGroup == null)
                source.outputAudioMixerGroup = _instance._soundGroup;

            if (fadeMusic)
            {
                // Home music returns after the clip length, whatever music was playing before.
                _instance.OnSoundComplete(source, () => { _instance.PlayMusic(_instance._homeMusic); });
            }

            if (loop)
                _instance.SetTimeOutGuard(source, timeOut > 0 ? timeOut : LOOP_TIME_OUT);

            // Looping is set on the source itself; non-looping sounds use PlayOneShot, which does
            // not repeat.
            source.loop = loop;
            // Delays within 0.01 s of zero play immediately; anything larger is scheduled as a
            // job. The method returns true in both cases, even though a scheduled sound has not
            // started yet.
            if (Mathf.Abs(delaySec) > 0.01f)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(delaySec, () =>
                {
                    if (loop == true)
                        source.Play();
                    else
                        source.PlayOneShot(source.clip, CrossRegionSettings.SoundVolume.Get());
                }, _instance));
            }
            else
            {
                if (loop == true)
                    source.Play();
                else
                    source.PlayOneShot(source.clip, CrossRegionSettings.SoundVolume.Get());
                return true;
            }

            return true;
        }

        public static bool PlayRandomSound(AudioSource[] possibleSounds, float delaySec = 0f, bool loop = false, bool fadeMusic = false, float timeOut = 0)
        {
            if (_instance == null || possibleSounds == null || possibleSounds.Length == 0)
                return false;

            // Random.Range with ints excludes the upper bound, so for three sources the index is
            // 0, 1 or 2.
            AudioSource source = possibleSounds[UnityEngine.Random.Range(0, possibleSounds.Length)];
            return PlaySound(source, delaySec, loop, fadeMusic, timeOut);
        }

        public static void StopSound(string name)
        {
            if (_instance == null || string.IsNullOrEmpty(name))
                return;

            AudioSource[] possibleSounds;
            if (!_instance._sounds.TryGetValue(name, out possibleSounds) || possibleSounds == null || possibleSounds.Length == 0)
            {
                MessageType type = Application.isEditor ? MessageType.Error : MessageType.Warning;
                Log.Message(type, "cannot find sound: ", name);
                return;
            }

            // Stops every currently playing source under the name, not only the one last chosen.
            for (int i = 0; i < possibleSounds.Length; ++i)
            {
                if (possibleSounds[i].isPlaying)
                    possibleSounds[i].Stop();
            }
        }

        public AudioMixerGroup GetSoundGroup()
        {
            return _soundGroup;
        }
    }
}
