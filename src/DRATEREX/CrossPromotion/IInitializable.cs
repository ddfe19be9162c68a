namespace DRATEREX.CrossPromotion
{
	/// <summary>
	/// A separate type from DRATEREX.Base.IDPBaseInitializable despite having the same single
	/// member.
	/// </summary>
	public interface IInitializable
	{
		void Initialize();
	}
}
