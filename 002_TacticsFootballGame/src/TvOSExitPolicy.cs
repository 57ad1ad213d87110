/*
 * Clears a quit-request flag before the first scene loads and provides the main-menu quit path,
 * which sets that flag before asking Unity to close the application.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    public static class TvOSExitPolicy
    {
        private static bool _explicitQuitRequested;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void LockSystemExit()
        {
            _explicitQuitRequested = false;
            KeepExitLocked();
        }

        public static void KeepExitLocked()
        {
        }

        public static void QuitFromMainMenu()
        {
            _explicitQuitRequested = true;
            Application.Quit();
        }
    }
}
