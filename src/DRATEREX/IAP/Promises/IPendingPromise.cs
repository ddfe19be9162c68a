/*
 * Rejectable promise that is resolved without a value.
 */
namespace DRATEREX.IAP.Promises
{
	public interface IPendingPromise : IRejectable
	{
		void Resolve();
	}
}
