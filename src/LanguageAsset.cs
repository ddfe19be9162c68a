/*
 * Pairs a language preference with its XML pack and the TextMeshPro font to use for it.
 */
using System;
using TMPro;
using UnityEngine;
using UniRx;

[Serializable]
public class LanguageAsset
{
	public LanguageReactiveProperty Language;
	public TextAsset LanguagePack;
	public TMP_FontAsset FontAsset;
}
