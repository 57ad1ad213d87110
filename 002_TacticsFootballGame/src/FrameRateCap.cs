/*
 * Before the first scene loads, the cap is applied and a hidden object that survives scene loads
 * is created to host FrameRateCapKeeper, whose pause and focus callbacks call Apply again.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Caps the frame rate at 60 with vSync off, and re-applies the cap when the application resumes or regains focus.
    /// </summary>
    public static class FrameRateCap
    {
        private const int TargetFramesPerSecond = 60;

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ApplyOnStartup()
        {
            Apply();
            GameObject keeperObject = new GameObject("FrameRateCap");
            // HideAndDontSave keeps the object out of the hierarchy and saved scenes, and
            // DontDestroyOnLoad keeps the keeper alive across scene changes.
            keeperObject.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(keeperObject);
            keeperObject.AddComponent<FrameRateCapKeeper>();
        }

        public static void Apply()
        {
            // vSync must be off, since Unity ignores targetFrameRate while vSync is on.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = TargetFramesPerSecond;
        }
    }

    internal sealed class FrameRateCapKeeper : MonoBehaviour
    {
        private void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                FrameRateCap.Apply();
            }
        }

        private void OnApplicationFocus(bool focused)
        {
            if (focused)
            {
                FrameRateCap.Apply();
            }
        }
    }
}
