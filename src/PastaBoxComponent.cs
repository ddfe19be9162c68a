/*
 * Gives each PastaBoxType a fixed name through an AsString extension, and tags a pasta box with
 * one type.
 */
using UnityEngine;
using AlphaECS.Unity;

public static class PastaBoxUtilities
{
	private static System.Collections.Generic.Dictionary<PastaBoxType, string> IDStringTable = new System.Collections.Generic.Dictionary<PastaBoxType, string>
	{
		{PastaBoxType.None, "None"},
		{PastaBoxType.Plastic, "Plastic"},
		{PastaBoxType.Paper, "Paper"}
	};

	/// <summary>
	/// A value missing from the table makes the indexer throw KeyNotFoundException.
	/// </summary>
	public static string AsString(this PastaBoxType value)
	{
		return IDStringTable[value];
	}
}

public class PastaBoxComponent : ComponentBehaviour
{
	public PastaBoxType Type;
}
