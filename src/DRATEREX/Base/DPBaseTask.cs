using System.Collections;

namespace DRATEREX.Base
{
    /// <summary>
    /// A coroutine run by DPBase, so it goes on whatever scene is loaded or unloaded.
    /// </summary>
    public class DPBaseTask
    {
        private readonly IEnumerator _coroutine;

        public DPBaseTask(IEnumerator coroutine, bool autostart)
        {
            _coroutine = coroutine;
            if (autostart)
            {
                Start();
            }
        }

        public void Start()
        {
            DPBase.Instance.StartCoroutine(_coroutine);
        }

        public void Stop()
        {
            DPBase.Instance.StopCoroutine(_coroutine);
        }
    }
}
