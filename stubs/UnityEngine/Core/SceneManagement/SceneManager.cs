// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes by name. The start registers a builder for each scene name (RegisterScene, a stand-in-only
    /// method); loading destroys the scene roots not kept by DontDestroyOnLoad, runs the builder and fires
    /// sceneLoaded. Inside a frame the load happens at the start of the next frame, as the engine does;
    /// called from outside the frame loop (the start) it happens at once.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static string s_PendingName;
        private static LoadSceneMode s_PendingMode;
        private static AsyncOperation s_PendingOperation;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: registers the code that builds the root objects of a scene.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_Builders[name] = build;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Request(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Request(sceneName, mode);
        }

        private static AsyncOperation Request(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            s_PendingName = sceneName;
            s_PendingMode = mode;
            s_PendingOperation = new AsyncOperation();
            AsyncOperation operation = s_PendingOperation;
            if (!PlayerLoopDriver.s_InFrame)
            {
                ProcessPendingLoad();
            }
            return operation;
        }

        /// <summary>Called by the frame loop: performs a requested load once its activation is allowed.</summary>
        internal static void ProcessPendingLoad()
        {
            if (s_PendingName == null || !s_PendingOperation.allowSceneActivation)
            {
                return;
            }
            string name = s_PendingName;
            LoadSceneMode mode = s_PendingMode;
            AsyncOperation operation = s_PendingOperation;
            s_PendingName = null;
            s_PendingOperation = null;

            if (mode == LoadSceneMode.Single)
            {
                ObjectLifecycle.DestroySceneRoots();
            }
            Scene scene = new Scene(name);
            try
            {
                s_Builders[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers != null)
            {
                foreach (Action<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(scene, mode);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            operation.MarkDone();
        }
    }
}
