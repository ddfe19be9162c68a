/*
 * Supported languages; numbering starts at 1, so zero is not a named language.
 */
namespace DRATEREX.Base.Language
{
	public enum DPBaseLanguage
	{
		ChineseSimplified = 1,
		ChineseTraditional,
		Danish,
		Dutch,
		English,
		EnglishAU,
		EnglishGB,
		Finnish,
		French,
		German,
		Indonesian,
		Italian,
		Japanese,
		Korean,
		Portuguese,
		Russian,
		Spanish,
		Swedish,
		Turkish
	}
}
