using System;

namespace DRATEREX.IAP.Promises
{
    /// <summary>
    /// A promise that settles with a PromisedT value.
    /// </summary>
    public interface IPromise<PromisedT>
    {
        void Then(Action<PromisedT> onResolved, Action<Exception> onRejected = null);
    }
}
