/*
 * Holds the interstitial configuration as static state and keeps the manager in step with it.
 * Initialize runs once. It first loads the cached JSON from PlayerPrefs, or a default asset for
 * the current orientation. If remote settings already hold the config, it then parses, caches and
 * applies it; otherwise it waits for a remote settings update to do the same. Remote data is
 * accepted only when its API version matches, and its entries are rebuilt from separate per-index
 * keys.
 */
using System;
using DRATEREX.Base;
using DRATEREX.Base.Language;
using DRATEREX.Interstitial.Core;
using UnityEngine;

namespace DRATEREX.Interstitial
{
	public class DPInterstitial
	{
		public static Action    OnShowInterstitial;
		public static Action	OnHideInterstitial;
		/// <summary>
		/// True only when the flag is set and at least one entry exists.
		/// </summary>
		public static bool		IsInterstitialEnabled
		{
			get
			{
				bool isInterstitialEnabled = false;

				if (interstitialData.interstitialEnabled == true && interstitialData.interstitialsData.Count > 0)
				{
					isInterstitialEnabled = true;
				}

				return isInterstitialEnabled;
			}
		}

		/// <summary>
		/// Starts as an empty instance so that IsInterstitialEnabled can be read before Initialize
		/// runs.
		/// </summary>
		private static DPInterstitialData interstitialData = new DPInterstitialData();

		public static DPInterstitialData InterstitialData
		{
			get
			{
				return interstitialData;
			}
		}
		
		/// <summary>
		/// The per-entry remote keys run from Interstitial_0 through Interstitial_12.
		/// </summary>
		private static int    interstitialMaxIndex = 13;
		private static string APIVersion = "3";
		
		private static bool isInitialized;

		private static string InterstitialDefaultConfigPath
		{
			get
			{
				string interstitialDefaultConfigPath;
				if (Screen.width > Screen.height)
				{
					interstitialDefaultConfigPath = "DPInterstitialDefaultConfig_Default_Landscape";
				}
				else
				{
					interstitialDefaultConfigPath = "DPInterstitialDefaultConfig_Default_Portrait";
				}
				return interstitialDefaultConfigPath;
			}
		}
		
		public static void Initialize()
		{
			if (isInitialized == false)
			{
				isInitialized = true;
				
				DPBaseLanguageManager.Instance.LoadModuleLanguage("DPInterstitial", OnLoadModuleLanguageComplete);

				LoadSettingsFromPlayerPrefs();
				
				if (interstitialData != null && interstitialData.interstitialEnabled)
				{
					// Reading Instance creates the manager on first use.
					DPInterstitialManager.Instance.UpadateRemoteSettingsInterstitialData();
				}

				if (RemoteSettings.HasKey(DPInterstitialKeys.InterstitialConfigData))
				{
					HandleRemoteSettingsInterstitialData();
					
					SaveSettingsFromPlayerPrefs();
					
					if (interstitialData.interstitialEnabled)
					{
						DPInterstitialManager.Instance.UpadateRemoteSettingsInterstitialData();
					}
				}
				else
				{
					// The handler stays subscribed, so every later remote settings update
					// re-parses, re-caches and re-applies the data.
					RemoteSettings.Updated += HandleRemoteUpdate;
				}
			}
		}

		private static void OnLoadModuleLanguageComplete()
		{
			DPLogger.Log("DPInterstitial: OnLoadModuleLanguageComplete");
		}

		/// <summary>
		/// Skips the once-only guard, the cache, remote settings and the API version check, and
		/// applies the given JSON directly.
		/// </summary>
		public static void InitializeTest(string RemoteSettingsInterstitialJSONData)
		{
			DPBaseLanguageManager.Instance.LoadModuleLanguage("DPInterstitial", OnLoadModuleLanguageComplete);
 
			try
			{
				interstitialData = JsonUtility.FromJson<DPInterstitialData>(RemoteSettingsInterstitialJSONData);
				DPInterstitialManager.Instance.UpadateRemoteSettingsInterstitialData();
			}
			catch (Exception e)
			{
				DPLogger.Log("Remote Settings has invalid JASON Data: " + e);
			}
		}

		public static void HandleRemoteUpdate()
		{
			HandleRemoteSettingsInterstitialData();
			// The current data is cached even when the remote version did not match and nothing
			// changed.
			SaveSettingsFromPlayerPrefs();

			DPInterstitialManager.Instance.UpadateRemoteSettingsInterstitialData();
		}

		public static void ShowInterstitial()
		{
			DPInterstitialManager.Instance.ShowInterstitial();
		}

		private static void LoadSettingsFromPlayerPrefs()
		{
			if (PlayerPrefs.HasKey(DPInterstitialKeys.InterstitialConfigData))
			{
				try
				{
					interstitialData = JsonUtility.FromJson<DPInterstitialData>(PlayerPrefs.GetString(DPInterstitialKeys.InterstitialConfigData));
				}
				catch (Exception e)
				{
					// A failed parse keeps the data held before, which on first load is the empty
					// starting instance.
					DPLogger.Log("Remote Settings has invalid JASON Data: " + e);
				}
			}
			else
			{
				interstitialData = Resources.Load<DPInterstitialDefaultConfig>(InterstitialDefaultConfigPath).interstitialsDefaultData;
			}
		}

		private static void SaveSettingsFromPlayerPrefs()
		{
			PlayerPrefs.SetString(DPInterstitialKeys.InterstitialConfigData, JsonUtility.ToJson(interstitialData));
		}

		private static void HandleRemoteSettingsInterstitialData()
		{
			try
			{
				var remoteSettingsInterstitialData = JsonUtility.FromJson<DPInterstitialData>(RemoteSettings.GetString(DPInterstitialKeys.InterstitialConfigData));
				if (APIVersion == remoteSettingsInterstitialData.APIVersion)
				{
					interstitialData = remoteSettingsInterstitialData;

					// Any entries in the main JSON are discarded; only the per-index keys supply
					// entries.
					interstitialData.interstitialsData.Clear();
					for (int i = 0; i < interstitialMaxIndex; i++)
					{
						string interstitialDataInIndexKey = "Interstitial_" + i;

						// Missing keys and the literal string null are skipped. Each entry has its
						// own try, so one bad entry does not drop the others, and entries with
						// canShow false are left out.
						if (RemoteSettings.HasKey(interstitialDataInIndexKey) && RemoteSettings.GetString(interstitialDataInIndexKey) != "null")
						{
							try
							{
								InterstitialData remoteSettingsInterstitialDataInIndex = JsonUtility.FromJson<InterstitialData>(RemoteSettings.GetString(interstitialDataInIndexKey));
								if (remoteSettingsInterstitialDataInIndex != null && remoteSettingsInterstitialDataInIndex.canShow)
								{
									interstitialData.interstitialsData.Add(remoteSettingsInterstitialDataInIndex);
								}
							}
							catch (Exception e)
							{
								DPLogger.Log("Remote Settings has invalid JASON Data: " + e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DPLogger.Log("Remote Settings has invalid JASON Data: " + e);
			}
		}
	}
}
