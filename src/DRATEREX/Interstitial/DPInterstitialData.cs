/*
 * Serializable shapes of the interstitial configuration, read from and written to JSON with
 * JsonUtility. Field names are therefore the JSON keys used in remote settings and in the
 * PlayerPrefs cache, and renaming a field stops older data from loading into it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DRATEREX.Interstitial
{
	[System.Serializable]
	public class DPInterstitialData
	{
		public string                APIVersion;
		public bool                  interstitialEnabled;
		/// <summary>
		/// Seconds the manager counts down before hiding the image.
		/// </summary>
		public float                 interstitialDisplayDurationTime;
		public List<InterstitialData> interstitialsData = new List<InterstitialData>();
	}
	
	[System.Serializable]
	public class InterstitialData
	{
		public string							interstitialImageName;
		public bool                             canShow;
		public string							interstitialIosURL;
		public string							interstitialGoogleURL;
		public string							interstitialAmazonURL;
		public InterstitialTextData       interstitialTopTextData = new InterstitialTextData();
		public InterstitialTextData  interstitialBottomTextData = new InterstitialTextData();
	}
 
	[System.Serializable]
	public class InterstitialTextData
	{
		public string        interstitialTTextMsgid;
		public Color32 interstitialTextColor;
		public Vector2 interstitialTextPosition;
	}
}
