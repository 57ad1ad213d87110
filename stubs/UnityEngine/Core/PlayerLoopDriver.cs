// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop the start drives: each RunFrame advances Time by 1/60 s, loads a pending scene,
    /// runs Start, the due fixed steps (FixedUpdate), Update, coroutines, LateUpdate, end-of-frame
    /// coroutines and pending Destroys. At the end of the frame in which Application.Quit was called,
    /// OnApplicationQuit is sent and every object is destroyed, as the engine does on quitting.
    /// </summary>
    public static class PlayerLoopDriver
    {
        private static bool s_QuitSent;
        internal static bool s_InFrame;

        /// <summary>Fired at the start of every frame, before any Update (e.g. input state for the frame).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Fired once per fixed step, after the FixedUpdate messages (the physics step hooks in here).</summary>
        public static event Action AfterFixedUpdate;

        /// <summary>Fired after LateUpdate (e.g. clearing "this frame" input flags).</summary>
        public static event Action AfterLateUpdate;

        /// <summary>Set by Application.Quit; the start stops running frames when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            AsyncOperation.s_MainThread = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = true;
            Time.Advance();
            AsyncOperation.CompleteQueued();
            SceneManager.ProcessPendingLoad();
            Raise(BeforeUpdate);
            ObjectLifecycle.RunStarts();
            while (Time.BeginFixedStep())
            {
                ObjectLifecycle.RunPhase(FramePhase.FixedUpdate);
                Raise(AfterFixedUpdate);
            }
            ObjectLifecycle.RunPhase(FramePhase.Update);
            CoroutineScheduler.Tick(false);
            ObjectLifecycle.RunPhase(FramePhase.LateUpdate);
            Raise(AfterLateUpdate);
            CoroutineScheduler.Tick(true);
            ObjectLifecycle.ProcessPendingDestroys();
            s_InFrame = false;
            if (QuitRequested && !s_QuitSent)
            {
                s_QuitSent = true;
                ObjectLifecycle.Shutdown();
            }
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
