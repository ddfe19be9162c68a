/*
 * Promise identity: an int Id and a Name.
 */
namespace DRATEREX.IAP.Promises
{
	public interface IPromiseInfo
	{
		int Id
		{
			get;
		}

		string Name
		{
			get;
		}
	}
}
