namespace DRATEREX.Base.FullSerializer
{
	/// <summary>
	/// The version info an AOT converter reports. Nothing here reads it yet, so it carries no
	/// members.
	/// </summary>
	public struct fsAotVersionInfo
	{
	}
}
