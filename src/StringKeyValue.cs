/*
 * One localized string entry: the key from a pack element and its text.
 */
using System;

[Serializable]
public class StringKeyValue
{
	public StringKeyValue(string key, string value)
	{
		Key = key;
		Value = value;
	}

	public String Key;
	public string Value;
}
