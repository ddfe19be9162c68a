/*
 * Key-value string store with set, get with a default, key check and delete.
 */
namespace DRATEREX.IAP.Base
{
	public interface IEncryptDataClient
	{
		void SetString(string key, string value);

		string GetString(string key, string defaultValue = "");

		bool HasKey(string key);

		void DeleteKey(string key);
	}
}
