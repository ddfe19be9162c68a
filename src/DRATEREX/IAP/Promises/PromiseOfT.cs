/*
 * Records the outcome and queues handlers in two multicast delegates until the promise settles.
 * Settle stores the outcome, takes the queued handlers away and passes them to Then, which now
 * takes its settled path; any Then call after that runs its handler at once. Success is judged by
 * _error being null, so Reject(null) runs the resolve handlers.
 */
using System;

namespace DRATEREX.IAP.Promises
{
    /// <summary>
    /// Settles once: a second Resolve or Reject throws. Handlers added before it settles run when
    /// it does, in the order they were added.
    /// </summary>
    public class Promise<PromisedT> : IPromise<PromisedT>, IPendingPromise<PromisedT>
    {
        private bool _settled;
        private PromisedT _value;
        private Exception _error;
        private Action<PromisedT> _onResolved;
        private Action<Exception> _onRejected;

        public void Resolve(PromisedT value)
        {
            Settle(value, null);
        }

        public void Reject(Exception ex)
        {
            Settle(default(PromisedT), ex);
        }

        public void Then(Action<PromisedT> onResolved, Action<Exception> onRejected = null)
        {
            if (!_settled)
            {
                // A null handler adds nothing here, and ?.Invoke skips an empty delegate.
                _onResolved += onResolved;
                _onRejected += onRejected;
            }
            else if (_error == null)
            {
                onResolved?.Invoke(_value);
            }
            else
            {
                onRejected?.Invoke(_error);
            }
        }

        private void Settle(PromisedT value, Exception error)
        {
            if (_settled)
            {
                throw new PromiseException("The promise has already settled.");
            }

            _settled = true;
            _value = value;
            _error = error;
            Action<PromisedT> onResolved = _onResolved;
            Action<Exception> onRejected = _onRejected;
            // The handlers are cleared before they run, so they are not kept after settling.
            _onResolved = null;
            _onRejected = null;
            Then(onResolved, onRejected);
        }
    }
}
