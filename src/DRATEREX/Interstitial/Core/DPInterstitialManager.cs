/*
 * Shows interstitial images in rotation, counts each one down and hides it, keeping one persistent
 * instance built from a resource prefab. Setup copies the showable image names from the static
 * configuration into a rotation list. Each show loads the current entry into the orientation's
 * controller, fades it in, advances the rotation and starts a countdown that hides it. A tap stops
 * the countdown and opens a parents' lock, whose result is logged; the image is hidden either way,
 * and the entry's link opens only on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DRATEREX.Base;
using DRATEREX.Interstitial;
using DPParentsLock;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DRATEREX.Interstitial.Core
{
	public class DPInterstitialManager : MonoBehaviour
	{
		private static DPInterstitialManager instance;

		private const string dpInterstitialManagerPath = "DPInterstitial";
		
		public static DPInterstitialManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = (Instantiate(Resources.Load(dpInterstitialManagerPath)) as GameObject).GetComponent<DPInterstitialManager>();
					instance.name = "DPInterstitialManager";
					// Orientation is read only here, so the layout chosen when the instance is
					// created is kept for the rest of the session.
					instance.CheckDeviceOrientation();
					DontDestroyOnLoad(instance.gameObject);
				}
				return instance;
			}
		}
		
		private bool isInterstitialShowing;
	
		[SerializeField]
		GameObject landscape;
		[SerializeField]
		GameObject portrait;
		[SerializeField]
		GameObject deviceOrientationObject;

		private DPInterstitialComponetsController interstitialComponetsController;
		
		[Space(10)]
		private DPInterstitialData				 remoteSettingsInterstitialData;
		/// <summary>
		/// Position in interstitialToShowList of the entry the next show will use.
		/// </summary>
		[SerializeField] int						 interstitialToShowIndex;
		List<string> interstitialToShowList = new List<string>();

		Dictionary<string, string> logEventFlurryParams = new Dictionary<string, string>();

		bool IsLandscapeModeOn
		{
			get
			{
				bool isLandscapeModeOn = true;
				// A square screen counts as portrait.
				if(Screen.width > Screen.height)
				{
					isLandscapeModeOn = true;
				}
				else
				{
					isLandscapeModeOn = false;
				}
				return isLandscapeModeOn;
			}
		}

		public void UpadateRemoteSettingsInterstitialData()
		{
			if (DPInterstitial.IsInterstitialEnabled)
			{
				SetupInterstitialComponetsControllerBaseOnData();
			}
		}
		
		private void SetupInterstitialComponetsControllerBaseOnData()
		{
			remoteSettingsInterstitialData = null;
			remoteSettingsInterstitialData = DPInterstitial.InterstitialData;
			interstitialToShowList.Clear();

			foreach (InterstitialData interstitialData in DPInterstitial.InterstitialData.interstitialsData)
			{
				if (interstitialData.canShow == true)
				{
					interstitialToShowList.Add(interstitialData.interstitialImageName);
				}

				if (interstitialToShowList.Count > 0)
				{
					// The starting position is drawn from the names collected so far; only the
					// draw made after the last entry is kept.
					interstitialToShowIndex = UnityEngine.Random.Range(0, interstitialToShowList.Count - 1);
				}
			}
		}

		public void ShowInterstitial()
		{
			if (DPInterstitial.IsInterstitialEnabled && isInterstitialShowing == false && interstitialToShowList.Count > 0)
			{
				isInterstitialShowing = true;

				deviceOrientationObject.SetActive(true);

				// Nothing is shown while the rotation list is empty, which happens if data became
				// enabled without being set up or has no showable entries.
				interstitialComponetsController.LoadIntersitial(interstitialToShowList[interstitialToShowIndex]);
				InterstitialFadeIn();

				// Advances the rotation with wrap-around: with three names, index 2 goes back to 0
				// and index 1 becomes 2.
				if (interstitialToShowIndex >= interstitialToShowList.Count - 1)
				{
					interstitialToShowIndex = 0;
				}
				else
				{
					interstitialToShowIndex += 1;
				}

				StartCoroutine(TimeToHideInterstitial());

				if(DPInterstitial.OnShowInterstitial != null)
				{
					DPInterstitial.OnShowInterstitial();
				}
			}
		}

		public void HideInterstitial()
		{				
			InterstitialFadeOut();
			interstitialComponetsController.interstitialCountdown.SetActive(false);
			// Frees the loaded sprite, since each show loads its image again from Resources.
			Resources.UnloadAsset(interstitialComponetsController.interstitialImage.sprite);
			
			if(DPInterstitial.OnHideInterstitial != null)
			{
				DPInterstitial.OnHideInterstitial();
			}
		}

		private void InterstitialFadeIn()
		{
			interstitialComponetsController.interstitialImage.GetComponent<CanvasRenderer>().SetAlpha(0);
			interstitialComponetsController.interstitial.SetActive(true);
			interstitialComponetsController.interstitialBG.gameObject.SetActive(true);
			interstitialComponetsController.interstitialCountdown.SetActive(true);
			interstitialComponetsController.interstitialImage.GetComponent<Image>().CrossFadeAlpha(1f, 0.5f, false);
			interstitialComponetsController.interstitialBG.GetComponent<Image>().CrossFadeAlpha(1f, 0.5f, false);
		}

		private void InterstitialFadeOut()
		{
			interstitialComponetsController.interstitial.SetActive(false);
			// The method is invoked by name, so renaming InterstitialFadeOutAll breaks this call.
			// Until it runs 0.6 seconds later, isInterstitialShowing stays true and no new show
			// can start.
			Invoke("InterstitialFadeOutAll", 0.6f);
		}

		private void InterstitialFadeOutAll()
		{
			interstitialComponetsController.interstitialBG.gameObject.SetActive(false);
			interstitialComponetsController.interstitialImage.GetComponent<Image>().CrossFadeAlpha(0f, 0.5f, false);
			deviceOrientationObject.SetActive(false);
			isInterstitialShowing = false;
		}
		
		public void OpenInterstitial()
		{
			// Stops the countdown so it cannot hide the image while the parents' lock is open; the
			// lock callback does the hiding instead.
			StopAllCoroutines();
			DPParentsLockManager.Show(OnParentsLockFinished, false, false);
		}

		private void OnParentsLockFinished(bool status)
		{
			logEventFlurryParams.Clear();
			// The logged name includes any language suffix that the controller added when loading.
			logEventFlurryParams.Add("InterstitialType", interstitialComponetsController.InterstitialImageNameForFlurry);
			if (status)
			{
				HideInterstitial();
				logEventFlurryParams.Add("InterstitialPassParentsLock", "Succeed");
				Application.OpenURL(interstitialComponetsController.interstitialURL);
			}
			else
			{
				logEventFlurryParams.Add("InterstitialPassParentsLock", "Failure");
				HideInterstitial();
			}
			DPAnalytics.LogEventFlurry("TapInterstitial", logEventFlurryParams);
		}

		private IEnumerator TimeToHideInterstitial()
		{
			// Ticks once a second and shows the remaining time. A duration of 3 shows 3, 2, 1, 0.
			// A duration of 2.5 shows 2.5, 1.5, 0.5, and then the negative step is clamped to 0. A
			// duration of 0 skips the loop and hides at once.
			float countdown = remoteSettingsInterstitialData.interstitialDisplayDurationTime;
			interstitialComponetsController.interstitialCountdownText.text = countdown.ToString();
			while (countdown != 0)
			{
				yield return new WaitForSeconds(1f);
				countdown--;
				if (countdown < 0)
				{
					countdown = 0;
				}
				interstitialComponetsController.interstitialCountdownText.text = countdown.ToString();
			}
			HideInterstitial();
		}

		/// <summary>
		/// Picks the layout root and the controller for the current orientation. If that root has
		/// no controller, the previous controller is kept, and that is null on first use.
		/// </summary>
		void CheckDeviceOrientation()
		{
			if (IsLandscapeModeOn == true)
			{
				deviceOrientationObject = landscape;
				if (landscape.GetComponent<DPInterstitialComponetsController>() != null)
				{
					interstitialComponetsController = landscape.GetComponent<DPInterstitialComponetsController>();
					interstitialComponetsController.IsLandscapeModeOn = true;
				}
			}
			else
			{
				deviceOrientationObject = portrait;
				if (portrait.GetComponent<DPInterstitialComponetsController>() != null)
				{
					interstitialComponetsController = portrait.GetComponent<DPInterstitialComponetsController>();
					interstitialComponetsController.IsLandscapeModeOn = false;
				}
			}
		}
	}
}
