/*
 * Rejectable promise that is resolved with a PromisedT value.
 */
namespace DRATEREX.IAP.Promises
{
	public interface IPendingPromise<PromisedT> : IRejectable
	{
		void Resolve(PromisedT value);
	}
}
