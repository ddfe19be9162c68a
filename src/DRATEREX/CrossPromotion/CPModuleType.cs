/*
 * Sections of the cross-promotion overlay; CPNews is the zero default.
 */
namespace DRATEREX.CrossPromotion
{
	public enum CPModuleType
	{
		CPNews,
		CPPromo,
		CPAboutUs,
		CPSettings,
		CPMain
	}
}
