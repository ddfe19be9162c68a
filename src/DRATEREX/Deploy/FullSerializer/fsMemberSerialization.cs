/*
 * How members are picked for serialization: opt-in, opt-out or default.
 */
namespace DRATEREX.Deploy.FullSerializer
{
	public enum fsMemberSerialization
	{
		OptIn,
		OptOut,
		Default
	}
}
