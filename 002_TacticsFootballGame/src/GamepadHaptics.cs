/*
 * Drives short controller rumble pulses and matching Mac trackpad taps for menu feedback through
 * static calls. The static entry points scale fixed motor strengths by
 * HapticPreferences.Multiplier and forward to the one live GamepadHaptics component held in
 * _instance. That component starts rumble on the current gamepad and merges overlapping pulses,
 * and its Update resets the motors once the unscaled end time passes. Each pulse also goes to
 * MacTrackpadHaptics, which messages the Objective-C runtime directly and switches itself off for
 * the rest of the process after its first failure.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Short, non-continuous controller pulses for in-app menu feedback.
    /// </summary>
    public sealed class GamepadHaptics : MonoBehaviour
    {
        private const float NavigationLowMotor = 0.48f;
        private const float NavigationHighMotor = 0.32f;
        private const float NavigationDuration = 0.075f;
        private const float WoodworkLowMotor = 0.95f;
        private const float WoodworkHighMotor = 0.82f;
        private const float WoodworkDuration = 0.20f;
        private const float SettingsPreviewDuration = 2f;

        public static void Ensure(GameObject host)
        {
            if (host != null && host.GetComponent<GamepadHaptics>() == null)
                host.AddComponent<GamepadHaptics>();
        }

        public static void PlayNavigationTick() => PlayNavigationFeedback();

        public static void PlayWoodworkImpact() => PlayWoodworkFeedback();

        public static void StopActiveFeedback() => _instance?.Stop();

        /// <summary>
        /// Ignores the preference multiplier so the settings screen can preview full strength: both
        /// motors at 1 for two seconds plus the strong trackpad pattern. With no live component the
        /// trackpad tap still plays.
        /// </summary>
        public static void PlayMaximumSettingsPreview()
        {
            _instance?.Play(1f, 1f, SettingsPreviewDuration);
            MacTrackpadHaptics.PlayWoodworkImpact(1f);
        }

        private static void PlayNavigationFeedback()
        {
            float multiplier = HapticPreferences.Multiplier;
            // A zero or negative multiplier mutes both the gamepad and the trackpad, since the
            // return comes before either call.
            if (multiplier <= 0f) return;

            _instance?.Play(
                NavigationLowMotor * multiplier,
                NavigationHighMotor * multiplier,
                NavigationDuration);
            MacTrackpadHaptics.PlayNavigationTick(multiplier);
        }

        private static void PlayWoodworkFeedback()
        {
            float multiplier = HapticPreferences.Multiplier;
            if (multiplier <= 0f) return;

            _instance?.Play(
                WoodworkLowMotor * multiplier,
                WoodworkHighMotor * multiplier,
                WoodworkDuration);
            MacTrackpadHaptics.PlayWoodworkImpact(multiplier);
        }

        /// <summary>
        /// Only one component is driven at a time, the most recently awakened one. OnDestroy clears
        /// this only if it still points at itself, so destroying an older duplicate leaves the
        /// newer one in place.
        /// </summary>
        private static GamepadHaptics _instance;
        private Gamepad _activePad;
        private float _endTime;
        private float _lowMotor;
        private float _highMotor;

        private void Awake()
        {
            _instance = this;
        }

        private void Update()
        {
            // Unscaled time keeps the pulse ending on schedule even when Time.timeScale is zero.
            if (_activePad != null && Time.unscaledTime >= _endTime)
            {
                _activePad.ResetHaptics();
                _activePad = null;
                _lowMotor = _highMotor = 0f;
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void OnDestroy()
        {
            Stop();
            if (_instance == this) _instance = null;
        }

        private void Play(float lowMotor, float highMotor, float duration)
        {
            var pad = Gamepad.current;
            // Only the gamepad the Input System reports as current gets rumble, and a disabled
            // component plays nothing, which matches OnDisable having stopped it.
            if (pad == null || !isActiveAndEnabled) return;

            // Switching to another pad stops the old one first, so it doesn't keep rumbling until
            // its timer runs out.
            if (_activePad != null && _activePad != pad) Stop();
            // Overlapping pulses on the same pad keep the stronger speed per motor. A navigation
            // tick (0.48, 0.32) arriving during a woodwork impact (0.95, 0.82) at multiplier 1
            // leaves the motors at 0.95 and 0.82.
            if (_activePad == pad && Time.unscaledTime < _endTime)
            {
                lowMotor = Mathf.Max(lowMotor, _lowMotor);
                highMotor = Mathf.Max(highMotor, _highMotor);
            }

            _activePad = pad;
            _lowMotor = lowMotor;
            _highMotor = highMotor;
            // The end time only extends, so a 0.075 s tick during a 0.2 s impact doesn't cut the
            // impact short.
            _endTime = Mathf.Max(_endTime, Time.unscaledTime + duration);
            _activePad.SetMotorSpeeds(_lowMotor, _highMotor);
        }

        /// <summary>
        /// Zeroing _endTime matters because Play takes the later of it and the new end. A stale
        /// future end time would otherwise stretch the next pulse.
        /// </summary>
        private void Stop()
        {
            if (_activePad != null)
                _activePad.ResetHaptics();
            _activePad = null;
            _lowMotor = _highMotor = 0f;
            _endTime = 0f;
        }
    }

    /// <summary>
    /// Plays a built-in Force Touch pattern only when the hosting environment
    /// really exposes Apple's NSHapticFeedbackManager to the Unity process.
    /// </summary>
    public static class MacTrackpadHaptics
    {
        private static bool _bridgeAvailable = true;
        private static System.IntPtr _managerClass;
        private static System.IntPtr _defaultPerformerSelector;
        private static System.IntPtr _performSelector;

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_getClass")]
        private static extern System.IntPtr objc_getClass(string name);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "sel_registerName")]
        private static extern System.IntPtr sel_registerName(string name);

        /// <summary>
        /// objc_msgSend is bound twice because each P/Invoke declaration fixes one signature. One
        /// returns an object pointer; the other passes a pattern and a time and returns nothing.
        /// </summary>
        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
        private static extern System.IntPtr SendObject(System.IntPtr receiver, System.IntPtr selector);

        [DllImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
        private static extern void SendHaptic(
            System.IntPtr receiver,
            System.IntPtr selector,
            long pattern,
            ulong performanceTime);

        public static void PlayNavigationTick() => PlayNavigationTick(HapticPreferences.Multiplier);

        public static void PlayNavigationTick(float intensity)
        {
            Perform(false, intensity);
        }

        public static void PlayWoodworkImpact(float intensity)
        {
            Perform(true, intensity);
        }

        /// <summary>
        /// Intensity only gates the call and selects the pattern; nothing passed to the system
        /// carries strength. Navigation below 0.5 sends pattern 1, while other navigation and every
        /// woodwork impact send pattern 0. Woodwork uses performance time 1 and navigation uses 2.
        /// For example, a navigation tick at multiplier 0.4 sends pattern 1 with time 2.
        /// </summary>
        private static void Perform(bool strong, float intensity)
        {
            if (intensity <= 0f) return;
            if (!_bridgeAvailable) return;
            try
            {
                // The class and selectors are looked up once and cached. If the class is missing,
                // messaging nil returns nil, and the null-performer check below then disables the
                // bridge.
                if (_managerClass == System.IntPtr.Zero)
                {
                    _managerClass = objc_getClass("NSHapticFeedbackManager");
                    _defaultPerformerSelector = sel_registerName("defaultPerformer");
                    _performSelector = sel_registerName("performFeedbackPattern:performanceTime:");
                }
                var performer = SendObject(_managerClass, _defaultPerformerSelector);
                if (performer == System.IntPtr.Zero) { _bridgeAvailable = false; return; }

                long pattern = !strong && intensity < 0.5f ? 1L : 0L;
                ulong time = strong ? 1UL : 2UL;
                SendHaptic(performer, _performSelector, pattern, time);
            }
            catch (System.Exception e)
            {
                // Any exception, such as the library failing to load off macOS, disables the
                // bridge for good and logs a single warning.
                _bridgeAvailable = false;
                Debug.LogWarning($"Mac Force Touch bridge unavailable: {e.Message}");
            }
        }
    }
}
