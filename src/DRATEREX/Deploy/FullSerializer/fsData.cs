namespace DRATEREX.Deploy.FullSerializer
{
	/// <summary>
	/// A serialized value, passed by ref to the serialization callbacks. Nothing here reads or
	/// builds one yet, so it carries no members.
	/// </summary>
	public sealed class fsData
	{
	}
}
