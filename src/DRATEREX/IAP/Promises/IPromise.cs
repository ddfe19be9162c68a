using System;

namespace DRATEREX.IAP.Promises
{
    /// <summary>
    /// A promise that settles with no value. The handlers given to Then run once, when it settles,
    /// or at once if it has already settled.
    /// </summary>
    public interface IPromise
    {
        void Then(Action onResolved, Action<Exception> onRejected = null);
    }
}
