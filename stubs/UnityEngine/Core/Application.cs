// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The running player: a Linux desktop build, data folder from UNITY_PERSISTENT_DATA_PATH.</summary>
    public static class Application
    {
        private static string s_PersistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    // Unity reads no such variable and on Linux uses
                    // ~/.config/unity3d/<company>/<product>; this stub falls back to
                    // ~/.local/share instead.
                    string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                        path = Path.Combine(home, ".local", "share", "TacticsFootball");
                    }
                    Directory.CreateDirectory(path);
                    s_PersistentDataPath = path;
                }
                return s_PersistentDataPath;
            }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            PlayerLoopDriver.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, whereas Unity opens it with the system's default handler.
            Debug.Log("OpenURL: " + url);
        }
    }
}
