/*
 * Asset holding a string-to-string dictionary, which starts out empty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "LanguagePack")]
public class LanguagePack : ScriptableObject
{
    public Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>();
}
