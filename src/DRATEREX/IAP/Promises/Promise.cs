using System;

namespace DRATEREX.IAP.Promises
{
    /// <summary>
    /// A promise with no value, kept by a Promise of bool underneath.
    /// </summary>
    public class Promise : IPromise, IPendingPromise
    {
        private readonly Promise<bool> _promise = new Promise<bool>();

        public void Resolve()
        {
            _promise.Resolve(true);
        }

        public void Reject(Exception ex)
        {
            _promise.Reject(ex);
        }

        public void Then(Action onResolved, Action<Exception> onRejected = null)
        {
            _promise.Then(_ => onResolved?.Invoke(), onRejected);
        }
    }
}
