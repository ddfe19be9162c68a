// Stand-in for Unity's UnityEngine.AsyncOperation: the progress of work the engine does over frames.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;
        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove => completedHandlers -= value;
        }
        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }
}
