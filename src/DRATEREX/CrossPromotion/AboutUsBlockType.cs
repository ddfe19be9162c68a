/*
 * Blocks an about-us page can show; None is the zero default.
 */
namespace DRATEREX.CrossPromotion
{
	public enum AboutUsBlockType
	{
		None,
		ConnectWithPandaBlock,
		NewsletterBlock,
		RateUsBlock,
		LearnMoreAboutBlock
	}
}
