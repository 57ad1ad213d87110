/*
 * Plays the match's sound effects and background music on AudioSources that it creates as children
 * of its own GameObject. Build or BuildForReplay must run first: each fills the clip fields and an
 * empty effect pool, then starts a coroutine that loops one music clip by alternating two sources.
 * Play hands each effect to an idle pooled voice. CrossfadeToNationTheme swaps that loop for a
 * nation's clip and restarts it. LateUpdate keeps both music sources at the audio listener, and
 * _musicRoutine holds whichever music coroutine is current so that a new one can stop it.
 */
using System.Collections;
using System;
using UnityEngine;

namespace TacticsFootball.Game
{
    public sealed class MatchAudio : MonoBehaviour
    {
        private const int SampleRate = 44100;
        private const string MainThemeResourcePath = "Audio/Music/MainTheme";
        private const string NationThemeResourceFolder = "Audio/Anthems/";
        private const string FirstBlowResourcePath = "Audio/Sfx/first_blow";
        private const string FinalBlowResourcePath = "Audio/Sfx/final_blow";
        private const string GoalResourcePath = "Audio/Sfx/goal";
        private const string HeadBounceResourcePath = "Audio/Sfx/boing";

        private const float MatchMusicVolume = 0.24f;
        private const float MusicFadeInDuration = 1.4f;
        private const float NationThemeCrossfadeDuration = 2.4f;
        private const float MusicLoopCrossfadeDuration = 2.5f;
        private const double MusicScheduleLeadTime = 1.0;
        private const int EffectSourcePoolSize = 8;

        /// <summary>
        /// Fixed-size pool of effect voices. Slots start null and are filled on demand by Play.
        /// </summary>
        private AudioSource[] _effectSources;
        /// <summary>
        /// _musicSource and _musicCrossfadeSource are the two voices used to loop music.
        /// CrossfadeToClip swaps which one each field refers to.
        /// </summary>
        private AudioSource _musicSource;
        private AudioSource _musicCrossfadeSource;
        private Coroutine _musicRoutine;
        private AudioListener _listener;

        private AudioClip _kick;
        private AudioClip _lobKick;
        private AudioClip _tackle;
        private AudioClip _firstBlow;
        private AudioClip _finalBlow;
        private AudioClip _goal;
        private AudioClip _headBounce;
        private AudioClip _woodwork;

        /// <summary>
        /// Builds effects plus the main theme loop. If the theme is missing, only effects are built
        /// and the music fields stay null.
        /// </summary>
        public void Build()
        {
            BuildEffects();
            BuildMatchMusic();
        }

        /// <summary>
        /// Replay variant: the nation's clip becomes the music loop from the start, and the main
        /// theme is never loaded. The string form of nation is appended to the anthem folder path,
        /// and if that load fails there is no music at all.
        /// </summary>
        public void BuildForReplay(NationalTeam nation)
        {
            BuildEffects();

            AudioClip nationTheme = Resources.Load<AudioClip>(NationThemeResourceFolder + nation);
            if (nationTheme == null)
            {
                Debug.LogWarning($"Nie znaleziono muzyki reprezentacji: {nation}. " +
                                 "Powtórka zostaje bez muzyki.");
                return;
            }

            BuildMusicSources(nationTheme);
        }

        /// <summary>
        /// Only allocates the pool array, so all eight slots are null. Kick, lob kick, tackle and
        /// woodwork are generated in code, and the other four clips are loaded and may be null.
        /// </summary>
        private void BuildEffects()
        {
            _effectSources = new AudioSource[EffectSourcePoolSize];
            _kick = CreateKick("Kick", 0.16f, 92f, 31);
            _lobKick = CreateKick("LobKick", 0.22f, 130f, 47);
            _tackle = CreateTackle();
            _firstBlow = LoadEffect(FirstBlowResourcePath);
            _finalBlow = LoadEffect(FinalBlowResourcePath);
            _goal = LoadEffect(GoalResourcePath);
            _headBounce = LoadEffect(HeadBounceResourcePath);
            _woodwork = CreateWoodwork();
        }

        /// <summary>
        /// The volume passed to Play is scaled by the source's 0.72 base volume, so a normal kick
        /// plays at about 0.72 × 0.82 ≈ 0.59.
        /// </summary>
        public void PlayKick(Vector3 position, bool lob = false)
        {
            Play(lob ? _lobKick : _kick, lob ? 0.72f : 0.82f, position);
        }

        public void PlayShot(Vector3 position)
        {
            Play(_kick, 1f, position);
        }

        public void PlayTackle(Vector3 position)
        {
            Play(_tackle, 0.9f, position);
        }

        /// <summary>
        /// Both whistles play non-spatially, so the position passed to Play has no audible effect.
        /// </summary>
        public void PlayOpeningWhistle()
        {
            Play(_firstBlow, 0.58f, transform.position, false);
        }

        public void PlayFinalWhistle()
        {
            Play(_finalBlow, 0.58f, transform.position, false);
        }

        public void PlayGoal(Vector3 position)
        {
            Play(_goal, 0.9f, position);
        }

        public void PlayHeadBounce(Vector3 position)
        {
            Play(_headBounce, 0.9f, position);
        }

        public void PlayWoodwork(Vector3 position)
        {
            Play(_woodwork, 0.85f, position);
        }

        /// <summary>
        /// Does nothing unless the music sources exist. If Build found no main theme, or a replay
        /// had no nation clip, the call only returns.
        /// </summary>
        public void CrossfadeToNationTheme(NationalTeam nation)
        {
            AudioClip nationTheme = Resources.Load<AudioClip>(NationThemeResourceFolder + nation);
            if (nationTheme == null)
            {
                Debug.LogWarning($"Nie znaleziono muzyki reprezentacji: {nation}. " +
                                 "Pozostaje główny motyw meczu.");
                return;
            }

            if (_musicSource == null || _musicCrossfadeSource == null)
            {
                return;
            }

            // Stopping the running loop first prevents two coroutines from writing the same
            // sources' volumes.
            if (_musicRoutine != null)
            {
                StopCoroutine(_musicRoutine);
            }

            _musicRoutine = StartCoroutine(CrossfadeToClip(nationTheme));
        }

        /// <summary>
        /// Picks a voice in three passes: first an idle existing voice, then a new voice in the
        /// first empty slot, and finally slot 0. A null clip or an unbuilt pool makes the call a
        /// no-op.
        /// </summary>
        private void Play(AudioClip clip, float volume, Vector3 position, bool spatial = true)
        {
            if (clip == null || _effectSources == null)
            {
                return;
            }

            AudioSource source = null;
            for (int i = 0; i < _effectSources.Length; i++)
            {
                if (_effectSources[i] != null && !_effectSources[i].isPlaying)
                {
                    source = _effectSources[i];
                    break;
                }
            }

            if (source == null)
            {
                for (int i = 0; i < _effectSources.Length; i++)
                {
                    if (_effectSources[i] == null)
                    {
                        source = CreateChildSource("MatchEffectAudio");
                        _effectSources[i] = source;
                        break;
                    }
                }
            }

            if (source == null)
            {
                // If every effect voice is busy, reuse the first voice instead of allowing an
                // unlimited number of AudioSource components to grow during a match.
                source = _effectSources[0];
            }

            // The voice is reset and fully reconfigured on every call, because a reused voice may
            // still carry another effect's position or spatial mode.
            source.Stop();
            source.transform.position = position;
            source.playOnAwake = false;
            source.spatialBlend = spatial ? 1f : 0f;
            source.spatialize = false;
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            // With minDistance 40 and maxDistance 64, spatial effects stay at full level within 40
            // units and only attenuate beyond that.
            source.minDistance = 40f;
            source.maxDistance = 64f;
            source.spread = 0f;
            source.volume = 0.72f;
            source.PlayOneShot(clip, volume);
        }

        private void BuildMatchMusic()
        {
            AudioClip theme = Resources.Load<AudioClip>(MainThemeResourcePath);
            if (theme == null)
            {
                Debug.LogWarning("Nie znaleziono muzyki meczu: Resources/Audio/Music/MainTheme");
                return;
            }

            BuildMusicSources(theme);
        }

        /// <summary>
        /// Both sources get the same clip because the loop is played by alternating them rather
        /// than with AudioSource.loop.
        /// </summary>
        private void BuildMusicSources(AudioClip initialClip)
        {
            _musicSource = CreateChildSource("MatchMusic");
            _musicCrossfadeSource = CreateChildSource("MatchMusicCrossfade");
            ConfigureMusicSource(_musicSource, initialClip);
            ConfigureMusicSource(_musicCrossfadeSource, initialClip);
            _musicRoutine = StartCoroutine(PlayCrossfadedMatchMusic(_musicSource, _musicCrossfadeSource));
        }

        private static AudioClip LoadEffect(string resourcePath)
        {
            AudioClip clip = Resources.Load<AudioClip>(resourcePath);
            if (clip == null)
            {
                Debug.LogWarning($"Nie znaleziono efektu dźwiękowego: Resources/{resourcePath}");
            }
            return clip;
        }

        /// <summary>
        /// Looping is disabled and volume starts at 0 because the coroutines schedule each repeat
        /// and drive the volume every frame.
        /// </summary>
        private static void ConfigureMusicSource(AudioSource source, AudioClip clip)
        {
            source.clip = clip;
            source.loop = false;
            source.playOnAwake = false;
            // Fully 3D with a 1–2 unit linear range: LateUpdate places the source on the listener,
            // so the distance stays under minDistance and the music is heard at full level. A
            // spread of 360 keeps it from panning.
            source.spatialBlend = 1f;
            source.spatialize = false;
            source.spread = 360f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 1f;
            source.maxDistance = 2f;
            source.volume = 0f;
            source.priority = 128;
        }

        private AudioSource CreateChildSource(string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(transform, false);
            return child.AddComponent<AudioSource>();
        }

        /// <summary>
        /// Runs FindAnyObjectByType every frame until a listener is found, then uses the cached
        /// one. If the cached listener is destroyed, the null check triggers a new search.
        /// </summary>
        private void LateUpdate()
        {
            if (_listener == null)
            {
                _listener = FindAnyObjectByType<AudioListener>();
            }
            if (_listener == null)
            {
                return;
            }

            Vector3 listenerPosition = _listener.transform.position;
            if (_musicSource != null)
            {
                _musicSource.transform.position = listenerPosition;
            }
            if (_musicCrossfadeSource != null)
            {
                _musicCrossfadeSource.transform.position = listenerPosition;
            }
        }

        /// <summary>
        /// Loops one clip by scheduling each repeat on the DSP clock and blending it with the
        /// previous pass. A non-negative existingClipStartDsp means first is already scheduled or
        /// playing from that time, so it is not scheduled again and no fade-in is applied.
        /// </summary>
        private IEnumerator PlayCrossfadedMatchMusic(AudioSource first,
                                                     AudioSource spare,
                                                     double existingClipStartDsp = -1.0)
        {
            if (first == null || spare == null || first.clip == null)
            {
                yield break;
            }

            AudioClip clip = first.clip;
            // Audio data must be loaded before the clip's length and scheduled playback can be
            // relied on, so the coroutine waits for loading across frames.
            if (clip.loadState == AudioDataLoadState.Unloaded)
            {
                clip.LoadAudioData();
            }
            while (clip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }
            if (clip.loadState == AudioDataLoadState.Failed)
            {
                Debug.LogWarning("Nie udało się wczytać muzyki meczu: " + clip.name);
                yield break;
            }

            // The crossfade lasts a quarter of the clip, limited to between 0.1 and 2.5 seconds. A
            // 120 s clip gets 2.5 s of fade after 117.5 s at full volume, and a 4 s clip gets 1 s
            // of fade after 3 s.
            float crossfadeDuration = Mathf.Min(MusicLoopCrossfadeDuration,
                                                Mathf.Max(0.1f, clip.length * 0.25f));
            double fullVolumeDuration = Math.Max(0.1, clip.length - crossfadeDuration);

            bool continuing = existingClipStartDsp >= 0.0;
            // Starting 0.1 s ahead gives PlayScheduled a start time that has not passed yet on the
            // DSP clock.
            double clipStartDsp = continuing
                ? existingClipStartDsp
                : AudioSettings.dspTime + 0.1;
            bool firstPlay = !continuing;

            AudioSource outgoing = first;
            AudioSource incoming = spare;

            if (!continuing)
            {
                outgoing.PlayScheduled(clipStartDsp);
            }

            while (outgoing != null && incoming != null)
            {
                double crossfadeStartDsp = clipStartDsp + fullVolumeDuration;
                // The next pass is scheduled one second before it must start. This lets
                // PlayScheduled begin it exactly on the DSP clock, while the frame loop only sets
                // volumes.
                double scheduleAtDsp = crossfadeStartDsp - MusicScheduleLeadTime;
                while (outgoing != null && AudioSettings.dspTime < scheduleAtDsp)
                {
                    float volume = CurrentMusicVolume;
                    // Only the first pass fades in, using SmoothStep over 1.4 s. For example, 0.7
                    // s after the start, fadeIn is 0.5 and the volume is half.
                    if (firstPlay)
                    {
                        float fadeIn = Mathf.Clamp01((float)((AudioSettings.dspTime - clipStartDsp)
                                                             / MusicFadeInDuration));
                        outgoing.volume = volume * Mathf.SmoothStep(0f, 1f, fadeIn);
                    }
                    else
                    {
                        outgoing.volume = volume;
                    }
                    yield return null;
                }
                if (outgoing == null || incoming == null)
                {
                    yield break;
                }

                firstPlay = false;
                // The spare source is rewound to sample 0 because it may still hold the end
                // position of its previous pass.
                incoming.Stop();
                incoming.timeSamples = 0;
                incoming.volume = 0f;
                incoming.PlayScheduled(crossfadeStartDsp);

                double crossfadeEndDsp = crossfadeStartDsp + crossfadeDuration;
                while (outgoing != null && incoming != null
                       && AudioSettings.dspTime < crossfadeEndDsp)
                {
                    float progress = Mathf.Clamp01((float)((AudioSettings.dspTime - crossfadeStartDsp)
                                                              / crossfadeDuration));
                    // Equal-power crossfade: cos² + sin² = 1, so the total power is constant. At
                    // the midpoint, each source plays at about 0.707 of the music volume.
                    float fadeAngle = progress * Mathf.PI * 0.5f;
                    float volume = CurrentMusicVolume;
                    outgoing.volume = volume * Mathf.Cos(fadeAngle);
                    incoming.volume = volume * Mathf.Sin(fadeAngle);
                    yield return null;
                }
                if (outgoing == null || incoming == null)
                {
                    yield break;
                }

                outgoing.Stop();
                outgoing.volume = 0f;
                incoming.volume = CurrentMusicVolume;
                // After the roles swap, the next pass counts from the moment the incoming source
                // started.
                AudioSource swap = outgoing;
                outgoing = incoming;
                incoming = swap;
                clipStartDsp = crossfadeStartDsp;
            }
        }

        /// <summary>
        /// Replaces the current loop with targetClip. Whichever source is currently louder becomes
        /// the outgoing one, so a crossfade interrupted mid-loop fades out the dominant sound.
        /// </summary>
        private IEnumerator CrossfadeToClip(AudioClip targetClip)
        {
            if (targetClip.loadState == AudioDataLoadState.Unloaded)
            {
                targetClip.LoadAudioData();
            }
            while (targetClip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }
            if (targetClip.loadState == AudioDataLoadState.Failed)
            {
                Debug.LogWarning("Nie udało się wczytać muzyki reprezentacji: " + targetClip.name);
                yield break;
            }

            AudioSource outgoing = _musicSource;
            AudioSource incoming = _musicCrossfadeSource;
            if (incoming.isPlaying && incoming.volume > outgoing.volume)
            {
                AudioSource swap = outgoing;
                outgoing = incoming;
                incoming = swap;
            }

            // The quieter source may still be audible from a half-finished loop crossfade, so it
            // is stopped and reconfigured before taking the new clip.
            incoming.Stop();
            ConfigureMusicSource(incoming, targetClip);
            incoming.timeSamples = 0;

            // 0.05 s of lead time keeps the scheduled start in the future relative to the DSP
            // clock.
            double targetStartDsp = AudioSettings.dspTime + 0.05;
            incoming.PlayScheduled(targetStartDsp);

            double crossfadeEndDsp = targetStartDsp + NationThemeCrossfadeDuration;
            while (AudioSettings.dspTime < crossfadeEndDsp)
            {
                float progress = Mathf.Clamp01((float)((AudioSettings.dspTime - targetStartDsp)
                                                          / NationThemeCrossfadeDuration));
                float fadeAngle = progress * Mathf.PI * 0.5f;
                float volume = CurrentMusicVolume;
                outgoing.volume = volume * Mathf.Cos(fadeAngle);
                incoming.volume = volume * Mathf.Sin(fadeAngle);
                yield return null;
            }

            outgoing.Stop();
            outgoing.volume = 0f;
            incoming.volume = CurrentMusicVolume;
            // The fields are swapped so that _musicSource always names the audible voice when the
            // loop coroutine restarts.
            _musicSource = incoming;
            _musicCrossfadeSource = outgoing;
            // The now-silent source also gets targetClip, so the restarted loop alternates two
            // copies of the nation clip.
            ConfigureMusicSource(_musicCrossfadeSource, targetClip);
            // Passing targetStartDsp makes the loop treat the already playing source as mid-pass,
            // so its first repeat lands exactly at the end of the clip.
            _musicRoutine = StartCoroutine(PlayCrossfadedMatchMusic(_musicSource,
                                                                    _musicCrossfadeSource,
                                                                    targetStartDsp));
        }

        /// <summary>
        /// Re-read every frame by the coroutines so that a change to the preference multiplier is
        /// heard during a fade. A multiplier of 0.5 gives 0.12.
        /// </summary>
        private static float CurrentMusicVolume =>
            MatchMusicVolume * AudioPreferences.MusicMultiplier;

        /// <summary>
        /// The fixed seed makes the noise the same on every build. The lambda captures the
        /// generator, so each sample draws the next value in order.
        /// </summary>
        private static AudioClip CreateKick(string name,
                                            float duration,
                                            float tone,
                                            int seed)
        {
            var random = new System.Random(seed);
            return CreateClip(name, duration, (time, progress) =>
            {
                // The exponential decay times (1 − progress) drops exactly to zero on the last
                // sample, so the clip ends without a click.
                float envelope = Mathf.Exp(-progress * 13f) * (1f - progress);
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                // The phase multiplier slides from 1.3 to 0.7 over the clip, which sweeps the tone
                // downward. The mix is 62% tone and 38% noise.
                return (Mathf.Sin(2f * Mathf.PI * tone * time * (1.3f - progress * 0.6f)) * 0.62f
                        + noise * 0.38f) * envelope;
            });
        }

        private static AudioClip CreateWoodwork()
        {
            // Four sine partials above 196 Hz, each weighted 1/(i + 1.4), ring with a slow decay.
            // A 1240 Hz tone decaying about eight times faster adds the attack.
            float[] partials = { 1f, 2.76f, 5.4f, 8.93f };
            return CreateClip("Woodwork", 0.85f, (time, progress) =>
            {
                float hit = Mathf.Exp(-progress * 26f);
                float ring = Mathf.Exp(-progress * 3.4f);
                float metallic = 0f;
                for (int i = 0; i < partials.Length; i++)
                {
                    metallic += Mathf.Sin(2f * Mathf.PI * 196f * partials[i] * time)
                                / (i + 1.4f);
                }
                return metallic * 0.42f * ring + hit * 0.3f * Mathf.Sin(2f * Mathf.PI * 1240f * time);
            });
        }

        private static AudioClip CreateTackle()
        {
            var random = new System.Random(73);
            return CreateClip("Tackle", 0.2f, (time, progress) =>
            {
                // Same envelope shape as the kick but with a slower decay, over a 62 Hz thud mixed
                // with 28% noise.
                float envelope = Mathf.Exp(-progress * 10f) * (1f - progress);
                float thud = Mathf.Sin(2f * Mathf.PI * 62f * time);
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);
                return (thud * 0.55f + noise * 0.28f) * envelope;
            });
        }

        /// <summary>
        /// Renders a mono, non-streamed clip at 44100 Hz by calling sample(time, progress) once per
        /// sample. For example, a duration of 0.16 gives CeilToInt(7056) = 7056 samples.
        /// </summary>
        private static AudioClip CreateClip(string name,
                                            float duration,
                                            Func<float, float, float> sample)
        {
            int sampleCount = Mathf.CeilToInt(duration * SampleRate);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                float time = i / (float)SampleRate;
                // Dividing by sampleCount − 1 makes progress exactly 1 on the last sample, so
                // envelopes written as functions of progress end where intended.
                float progress = i / (float)(sampleCount - 1);
                // Clamped to [−1, 1] because the summed partials and noise can exceed the range a
                // float sample allows.
                samples[i] = Mathf.Clamp(sample(time, progress), -1f, 1f);
            }

            AudioClip clip = AudioClip.Create(name, sampleCount, 1, SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
