/*
 * OBB handling: None, TextAsset or Unity; None is zero.
 */
namespace DRATEREX.Deploy.Runtime
{
	public enum OBBMode
	{
		None,
		TextAsset,
		Unity
	}
}
