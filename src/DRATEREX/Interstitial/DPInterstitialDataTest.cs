using System.Collections.Generic;
using DRATEREX.Base.Language;
using DRATEREX.Base;
using UnityEngine;

namespace DRATEREX.Interstitial
{
	[System.Serializable]
	public class InterstitialDataTest
	{
		[HideInInspector]
		public string interstitial;
		[TextArea(30, 100)]
		public string interstitialDataForRemoteSettings;
	}
	public class DPInterstitialDataTest : MonoBehaviour
	{
		[SerializeField] private bool                     cleanInterstitialPlayerPrefs;
		[SerializeField] private bool                     testRemoteSettingsShowInterstitial;
		[SerializeField] private bool					  testDPRemoteSettingsInterstitialData;
		[SerializeField] private DPInterstitialDefaultConfig remoteSettingsInterstitialDefaultConfig;
		[SerializeField] private string                    forRemoteSettingsInterstitialData;
		[SerializeField] List<InterstitialDataTest> InterstitialData = new List<InterstitialDataTest>();

		private void Start()
		{
			DPBase.Instance.OnUtilitiesAndModulesLaunched += Instance_OnUtilitiesAndModulesLaunched;
			DPBase.Instance.LaunchUtilitiesAndModules();
		}

		private void Instance_OnUtilitiesAndModulesLaunched()
		{
			// Unsubscribes first so that the handler runs only once.
			DPBase.Instance.OnUtilitiesAndModulesLaunched -= Instance_OnUtilitiesAndModulesLaunched;
			foreach (InterstitialData interstitialData in remoteSettingsInterstitialDefaultConfig.interstitialsDefaultData.interstitialsData)
			{
				if (interstitialData.canShow == true)
				{
					var interstitialDataTest = new InterstitialDataTest();
					interstitialDataTest.interstitial = interstitialData.interstitialImageName;
					interstitialDataTest.interstitialDataForRemoteSettings = JsonUtility.ToJson(interstitialData, true);
					InterstitialData.Add(interstitialDataTest);
				}
			}
			// The normal remote path clears the entries in this JSON and reads them from per-index
			// keys, so those keys need the separate entry values built above.
			forRemoteSettingsInterstitialData = JsonUtility.ToJson(remoteSettingsInterstitialDefaultConfig.interstitialsDefaultData, false);
			if (testDPRemoteSettingsInterstitialData)
			{
				DPInterstitial.InitializeTest(forRemoteSettingsInterstitialData);
			}
		}

		void Update()
		{
			if (testRemoteSettingsShowInterstitial || Input.GetKeyDown(KeyCode.I))
			{
				// The toggle resets itself, so each tick of it triggers one show.
				testRemoteSettingsShowInterstitial = false;
				if (DPInterstitial.IsInterstitialEnabled)
				{
					DPInterstitial.ShowInterstitial();
				}
			}
		}
	}
}
