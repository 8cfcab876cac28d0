// Stand-in for UnityEngine.ResourceManagement.AsyncOperations: an AsyncOperationHandle<T> that is
// always complete (headless nothing loads asynchronously) and AsyncOperationStatus.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly TObject m_Result;
        private readonly bool m_Valid;

        public AsyncOperationHandle(TObject result) { m_Result = result; m_Valid = true; }

        public bool IsDone { get { return true; } }
        public float PercentComplete { get { return 1f; } }
        public AsyncOperationStatus Status { get { return m_Valid ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.None; } }
        public Exception OperationException { get { return null; } }
        public TObject Result { get { return m_Result; } }
        public bool IsValid() { return m_Valid; }
        public TObject WaitForCompletion() { return m_Result; }

        /// <summary>The handle is already complete, so a handler added runs at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (value != null) value(this); }
            remove { }
        }

        // Yielding the handle in a coroutine finishes at once.
        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return false; }
        void IEnumerator.Reset() { }
    }
}
