/*
 * Fills one orientation's interstitial layout for a given image name. It loads the sprite from
 * Resources, logs the showing, and copies the link and the top and bottom text settings from the
 * matching configuration entry. The manager sets IsLandscapeModeOn to choose the image folder, and
 * reads interstitialURL and the analytics name back after loading.
 */
using System;
using System.Collections.Generic;
using DRATEREX.Base;
using DRATEREX.Base.Language;
using DRATEREX.Base.Language.Services;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.Interstitial {
	[Serializable]
	public class DPInterstitialComponetsController : MonoBehaviour
	{
		private const string interstitialImagesPath = "InterstitialsImages/";

		public GameObject interstitial;
		public Image      interstitialImage;
		public Image      interstitialBG;
		public string     interstitialURL;
		public GameObject interstitialCountdown;
		public Text       interstitialCountdownText;
		public Text interstitialTopText;
		public Text interstitialBottomText;
		  
		[HideInInspector]
		public bool IsLandscapeModeOn;

		/// <summary>
		/// Set on each load, including any language suffix.
		/// </summary>
		private string interstitialImageNameForFlurry;

		private Sprite interstitialSprite;

		public string InterstitialImageNameForFlurry
		{
			get
			{
				return interstitialImageNameForFlurry;
			}
		}

		public void LoadIntersitial(string interstitialImageName)
		{
			UpdateDataInInterstitial(interstitialImageName);
		}
		
		private void UpdateDataInInterstitial(string interstitialImageName)
		{
			// Only the InterstitialPlus image has a Chinese variant: under simplified or
			// traditional Chinese the name becomes InterstitialPlusCN, which is used for both the
			// sprite and the analytics name.
			if (interstitialImageName == DPInterstitialID.InterstitialPlus)
			{
				if (DPBaseLanguageChecker.GetLanguage() == DPBaseLanguage.ChineseSimplified || DPBaseLanguageChecker.GetLanguage() == DPBaseLanguage.ChineseTraditional)
				{
					interstitialImageName += "CN";
				}
			}
			
			interstitialImageNameForFlurry = interstitialImageName;
		
			Dictionary<string, string> LogEventFlurryParams = new Dictionary<string, string>();
			LogEventFlurryParams.Add("InterstitialType", interstitialImageName);
			DPAnalytics.LogEventFlurry("ShowInterstitial", LogEventFlurryParams);
			
			// For example, InterstitialPlusCN in portrait loads
			// InterstitialsImages/Portrait/InterstitialPlusCN; a missing sprite loads as null.
			string interstitialImagesPathAndImageName = interstitialImagesPath + GetDeviceOrientationPath() + interstitialImageName;
			Debug.Log(interstitialImagesPathAndImageName);
			interstitialSprite = Resources.Load<Sprite>(interstitialImagesPathAndImageName);
			interstitialImage.sprite = interstitialSprite;
			// Restores the plain name so the configuration entry can be matched.
			if (interstitialImageName == "InterstitialPlusCN")
			{
				interstitialImageName = DPInterstitialID.InterstitialPlus;
			}
			
			// When the flag is off, the link and texts keep whatever the previous load set.
			if (DPInterstitial.InterstitialData.interstitialEnabled)
			{
				foreach (InterstitialData interstitialDataInList in DPInterstitial.InterstitialData.interstitialsData)
				{
					// Every matching entry overwrites these fields, so with a duplicate name the
					// last entry's settings win.
					if (interstitialDataInList.interstitialImageName == interstitialImageName)
					{
						interstitialURL = GetInterstitialURLBaseOnPlatform(interstitialDataInList);

						interstitialTopText.text = interstitialDataInList.interstitialTopTextData.interstitialTTextMsgid;
						interstitialTopText.rectTransform.anchoredPosition = interstitialDataInList.interstitialTopTextData.interstitialTextPosition;
						interstitialTopText.color = interstitialDataInList.interstitialTopTextData.interstitialTextColor;
						
						interstitialBottomText.text = interstitialDataInList.interstitialBottomTextData.interstitialTTextMsgid;
						
						interstitialBottomText.text = interstitialDataInList.interstitialBottomTextData.interstitialTTextMsgid;
						interstitialBottomText.rectTransform.anchoredPosition = interstitialDataInList.interstitialBottomTextData.interstitialTextPosition;
						interstitialBottomText.color = interstitialDataInList.interstitialBottomTextData.interstitialTextColor;
					}
				}
			}
		}

		private string GetDeviceOrientationPath()
		{
			string deviceOrientationPath = "Landscape/";
			
			if (IsLandscapeModeOn == false)
			{
				deviceOrientationPath = "Portrait/";
			}

			return deviceOrientationPath;
		}

		private string GetInterstitialURLBaseOnPlatform(InterstitialData interstitialData)
		{
			// The platform is lowercased and compared against ios, google and amazon; any other
			// platform gives an empty link.
			string playform = DPBase.Instance.RuntimeCoreData.buildInformationData.platform.ToLower();

			string interstitialURL = string.Empty;
			
			if (playform == "ios")
			{
				interstitialURL = interstitialData.interstitialIosURL;
			}
			else if (playform == "google")
			{
				interstitialURL = interstitialData.interstitialGoogleURL;
			}
			else if (playform == "amazon")
			{
				interstitialURL = interstitialData.interstitialAmazonURL;
			}

			return interstitialURL;
		}
		
		[Serializable]
		public class InterstitialComponet
		{
			public string interstitialImageName;
			public string interstitialURL;
		}
	}
}
