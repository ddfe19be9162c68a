/*
 * Maps each KnifeType to a fixed name string through an AsString extension method, and lets a
 * cutting board hold one KnifeType.
 */
using UnityEngine;
using AlphaECS.Unity;

public static class KnifeTypeUtilites
{
	private static System.Collections.Generic.Dictionary<KnifeType, string> IDStringTable = new System.Collections.Generic.Dictionary<KnifeType, string>
	{
		{KnifeType.PizzaKnife, "PizzaKnife"},
		{KnifeType.Cleaver, "Cleaver"},
		{KnifeType.BreadKnife, "BreadKnife"},
		{KnifeType.Slicer, "Slicer"},
        {KnifeType.Grater, "Grater"},
		{KnifeType.None, "None"},
        {KnifeType.ChefsKnife, "ChefsKnife"},
	};

	/// <summary>
	/// Any value missing from the table, such as an integer cast to KnifeType, makes the dictionary
	/// indexer throw KeyNotFoundException.
	/// </summary>
	public static string AsString(this KnifeType value)
	{
		return IDStringTable[value];
	}
}

public class CuttingBoardComponent : ComponentBehaviour
{
	public KnifeType Type;
}
