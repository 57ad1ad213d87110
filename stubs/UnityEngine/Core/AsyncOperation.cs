// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// A background operation a coroutine can yield on. Subclasses call MarkDone;
    /// when that happens off the main thread the completion is applied at the start of the next frame,
    /// so isDone and the completed event always change on the main thread.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private static readonly ConcurrentQueue<AsyncOperation> s_Queued = new ConcurrentQueue<AsyncOperation>();
        internal static int s_MainThread;

        private Action<AsyncOperation> m_Completed;
        private bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        /// <summary>For subclasses: the operation has finished (may be called from any thread).</summary>
        protected internal void MarkDone()
        {
            if (s_MainThread != 0 && Thread.CurrentThread.ManagedThreadId != s_MainThread)
            {
                s_Queued.Enqueue(this);
                return;
            }
            Finish();
        }

        /// <summary>Completes the operation at the start of the next frame.</summary>
        internal void CompleteNextFrame()
        {
            s_Queued.Enqueue(this);
        }

        /// <summary>Start of a frame: completes what finished off the main thread or was deferred.</summary>
        internal static void CompleteQueued()
        {
            int count = s_Queued.Count;
            AsyncOperation operation;
            while (count-- > 0 && s_Queued.TryDequeue(out operation))
            {
                operation.Finish();
            }
        }

        private void Finish()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
