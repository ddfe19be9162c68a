/*
 * Loads XML language packs at initialization and keeps TextMeshPro text on entities in step with
 * the current language. Initialize picks a starting language from the device's system language. It
 * then parses each pack whose root Language element has ID and language attributes into the
 * languagePacks list. OnEnable tracks the font for the current language. For each text entity, it
 * also rewrites the text and font whenever the language or the entity's string key changes and a
 * matching entry exists.
 */
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using System.Xml.Linq;
using ModestTree;
using AlphaECS.Unity;

public class LanguageSwitchSystem : SystemBehaviour
{
	public LanguageReactiveProperty CurrentLanguage;
	[HideInInspector] public TMP_FontAsset CurrentFont;
	[SerializeField] public System.Collections.Generic.List<LanguageAsset> Languages = new System.Collections.Generic.List<LanguageAsset>();
	private AlphaECS.IGroup textComponents;
	private System.Collections.Generic.List<Language> languagePacks = new System.Collections.Generic.List<Language>();

	public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager, AlphaECS.GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		var LanguageLibrary = new System.Collections.Generic.Dictionary<LanguagePreference, SystemLanguage>
			{
				{LanguagePreference.enUS, SystemLanguage.English},
				{LanguagePreference.zhCN, SystemLanguage.ChineseSimplified},
				{LanguagePreference.deDE, SystemLanguage.German},
			};

		// Falls back to enUS when the device language is not in the table; otherwise Last picks
		// the preference mapped to it, so a German device gives deDE.
		CurrentLanguage.Value = (!LanguageLibrary.ContainsValue(Application.systemLanguage) ? LanguagePreference.enUS : LanguageLibrary.Last(v => v.Value == Application.systemLanguage).Key);

		languagePacks = new System.Collections.Generic.List<Language>();
		// A pack missing the root element or either attribute is skipped, and only child elements
		// with a key attribute become entries. Packs are later matched by comparing LanguageID
		// with the preference's ToString, so the ID must equal the enum name, such as enUS.
		Languages.Select(l => l.LanguagePack)
			 .Where(languageFile =>
				 XDocument.Parse(languageFile.text).Element("Language") != null &&
				XDocument.Parse(languageFile.text).Element("Language").Attribute("ID") != null &&
				XDocument.Parse(languageFile.text).Element("Language").Attribute("language") != null)
			 .ForEach(languageFile =>
			 {
				 var language = new Language(XDocument.Parse(languageFile.text).Element("Language").Attribute("language").Value,
					 XDocument.Parse(languageFile.text).Element("Language").Attribute("ID").Value);
				 (XDocument.Parse(languageFile.text).Element("Language")).Elements()
					 .Where(entry => entry.Attribute("key") != null)
					 .ForEach(entry => language.StringKeyValueList.Add(new StringKeyValue(entry.Attribute("key").Value, entry.Value)));
				 languagePacks.Add(language);
			 });

		textComponents = CreateGroup(typeof(TextComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Only languages listed in Languages update CurrentFont; when several assets share a
		// language, the last one wins.
		CurrentLanguage.DistinctUntilChanged().Where(cl => Languages.Any(la => la.Language.Value == cl)).Subscribe(cl =>
		{
			CurrentFont = Languages.Last(l => l.Language.Value == cl).FontAsset;
		}).AddTo(Disposer);

		textComponents.OnAdd().Subscribe(t =>
		{
			var textComponent = t.GetComponent<TextComponent>();
			var textMesh = textComponent.GetComponent<TextMeshPro>();
			var textMeshUGUI = textComponent.GetComponent<TextMeshProUGUI>();

			// Either stream firing re-runs the lookup. The update is dropped unless the language
			// has an asset, a pack with its ID and an entry for the key, so otherwise the text is
			// left as it was. When a key is duplicated, the last entry is used.
			var enableDisposable = Observable.Merge(
				CurrentLanguage.DistinctUntilChanged().Select(_ => true),
				textComponent.StringKey.DistinctUntilChanged().Select(_ => true)
			)
			.Where(_ => Languages.Any(languageAsset => CurrentLanguage.Value == languageAsset.Language.Value)
				 && languagePacks.Any(language => CurrentLanguage.Value.ToString() == language.LanguageID)
				 && languagePacks.Last(language => CurrentLanguage.Value.ToString() == language.LanguageID).StringKeyValueList.Any(stringKeyValue => stringKeyValue.Key == textComponent.StringKey.Value))
			.Subscribe(cl =>
			{
				var dialogueValue = languagePacks.Last(l => l.LanguageID == CurrentLanguage.Value.ToString()).StringKeyValueList.Last(stringKeyValue => stringKeyValue.Key == textComponent.StringKey.Value).Value;
				// A TextMeshPro component takes precedence; the UGUI variant is written only when
				// the 3D one is absent, and with neither nothing is written.
				if (textMesh != null)
				{
					textMesh.text = dialogueValue;
					if (textMesh.font != CurrentFont)
					{
						textMesh.font = CurrentFont;
					}
				}
				else if (textMeshUGUI != null)
				{
					textMeshUGUI.text = dialogueValue;
					if (textMeshUGUI.font != CurrentFont)
					{
						textMeshUGUI.font = CurrentFont;
					}
				}
			}).AddTo(textComponent.Disposer).AddTo(Disposer);
			}).AddTo(Disposer);
	}
}
