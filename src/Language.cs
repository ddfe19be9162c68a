/*
 * Holds one parsed language pack: its display name, its ID, and the key/value strings read from
 * it.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class Language
{
	public Language(string languageName, string languageID)
	{
		LanguageName = languageName;
		LanguageID = languageID;
	}

	public string LanguageName;
	public string LanguageID;
	public List<StringKeyValue> StringKeyValueList = new List<StringKeyValue>();
}
