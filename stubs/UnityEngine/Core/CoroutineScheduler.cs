// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Runs coroutines: each one steps until it yields, then waits on what it yielded.</summary>
    internal static class CoroutineScheduler
    {
        private static readonly object NextFrame = new object();
        private static readonly object EndOfFrame = new object();
        private static readonly object Seconds = new object();

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            s_Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && coroutine.m_Owner == owner)
            {
                Finish(coroutine);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            if (coroutine.m_Finished)
            {
                return;
            }
            coroutine.m_Finished = true;
            s_Running.Remove(coroutine);
            while (coroutine.m_Stack.Count > 0)
            {
                IDisposable disposable = coroutine.m_Stack.Pop() as IDisposable;
                try
                {
                    disposable?.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (after Update, or at the end of the frame).</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Finished)
                {
                    continue;
                }
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if ((endOfFrame || c.m_SteppedFrame != Time.frameCount) && IsReady(c, endOfFrame))
                {
                    Step(c);
                }
            }
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            object waiting = c.m_Waiting;
            if (waiting == EndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (waiting == NextFrame)
            {
                return true;
            }
            if (waiting == Seconds)
            {
                return Time.s_Time + 1e-5 >= c.m_ResumeTime;
            }
            if (waiting is Coroutine other)
            {
                return other.m_Finished;
            }
            if (waiting is AsyncOperation operation)
            {
                return operation.isDone;
            }
            return true;
        }

        private static void Step(Coroutine c)
        {
            c.m_SteppedFrame = Time.frameCount;
            while (!c.m_Finished)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Finished)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    (top as IDisposable)?.Dispose();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds wait)
                {
                    c.m_Waiting = Seconds;
                    c.m_ResumeTime = Time.s_Time + wait.m_Seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    c.m_Waiting = EndOfFrame;
                }
                else if (yielded is Coroutine || yielded is AsyncOperation)
                {
                    c.m_Waiting = yielded;
                }
                else
                {
                    c.m_Waiting = NextFrame;
                }
                return;
            }
        }
    }
}
