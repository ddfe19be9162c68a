/*
 * Chooses how members are selected for serialization: opt-in, opt-out or default.
 */
namespace DRATEREX.Base.FullSerializer
{
	public enum fsMemberSerialization
	{
		OptIn,
		OptOut,
		Default
	}
}
