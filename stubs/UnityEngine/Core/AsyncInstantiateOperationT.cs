// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>InstantiateAsync's result: the copies, ready when the operation is done (the next frame).</summary>
    public sealed class AsyncInstantiateOperation<T> : AsyncInstantiateOperation where T : Object
    {
        private readonly T[] m_Result;

        internal AsyncInstantiateOperation(T[] result)
        {
            m_Result = result;
        }

        public T[] Result
        {
            get { return isDone ? m_Result : null; }
        }
    }
}
