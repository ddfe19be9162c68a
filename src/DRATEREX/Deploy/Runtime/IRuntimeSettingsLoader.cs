/*
 * Looks up a setting by string key, returning a bool and giving the setting through an out string.
 */
namespace DRATEREX.Deploy.Runtime
{
	public interface IRuntimeSettingsLoader
	{
		bool GetValue(string key, out string value);
	}
}
