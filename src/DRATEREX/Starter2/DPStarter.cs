/*
 * Runs a single starter. On Awake it claims the static instance and initializes its player. On
 * Start it initializes the build platform specification, whose post-steps event starts playback.
 * When the player finishes, the next scene in build order is loaded additively and the state
 * becomes Idle. Release fades the background out, raises OnReleaseStart and unloads the scene
 * named after this class. When Unity reports that unload, onReleaseComplete runs once and is
 * cleared.
 */
using System;
using DRATEREX.Starter2.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace DRATEREX.Starter2
{
	public class DPStarter : MonoBehaviour
	{
		public event Action OnReleaseStart;

		public event Action OnReleaseComplete
		{
			add
			{
				// Removing first keeps a handler from being registered twice.
				onReleaseComplete -= value;
				onReleaseComplete += value;
			}

			remove
			{
				onReleaseComplete -= value;
			}
		}

		public static DPStarter Instance
		{
			get
			{
				return instance;
			}
		}

		public static bool IsPresent
		{
			get
			{
				return instance != null;
			}
		}

		public bool IsReleasePending
		{
			get
			{
				return isReleasePending;
			}
		}

		private void Awake()
		{
			// A second starter quits the whole application instead of running alongside the first.
			if (instance != null)
			{
				DPStarterLogHelper.LogError("More than one DPStarter instance detected. Quitting.");
				Application.Quit();
				return;
			}

			DPStarterLogHelper.Log("Initializing.");
			instance = this;
			DontDestroyOnLoad(eventSystem.gameObject);
			state = DPStarterState.Busy;
			player.Initialize();
			player.OnComplete += HandleOnPlayerComplete;
		}

		private void Start()
		{
			DPStarterLogHelper.Log("Starting build platform specification.");
			// Subscribing before Initialize puts the handler in place even if Initialize raises
			// the event at once.
			buildPlatformSpecification.OnProcessBuildPlatformPostSteps += BuildPlatformSpecification_OnProcessBuildPlatformPostSteps;
			buildPlatformSpecification.Initialize();
		}

		private void OnDestroy()
		{
			instance = null;
		}

		private void BuildPlatformSpecification_OnProcessBuildPlatformPostSteps()
		{
			DPStarterLogHelper.Log("Playing.");
			player.Play();
		}

		private void HandleOnPlayerComplete()
		{
			audioListener.enabled = false;
			StartCoroutine(LoadNextSceneRoutine());
		}

		private System.Collections.IEnumerator LoadNextSceneRoutine()
		{
			DPStarterLogHelper.Log("Loading the next scene.");
			AsyncOperation loading = SceneManager.LoadSceneAsync(GetNextSceneIndex(), LoadSceneMode.Additive);

			while (!loading.isDone)
			{
				yield return loading;
			}

			state = DPStarterState.Idle;
			DPStarterLogHelper.Log("Loading completed. Waiting to be released.");
		}

		private int GetNextSceneIndex()
		{
			// Needs a loaded scene named like this class; the scene at the next build index after
			// it is returned.
			return SceneManager.GetSceneByName(typeof(DPStarter).Name).buildIndex + 1;
		}

		public void Release()
		{
			// Repeated calls while a release is pending only log, so the routine starts once.
			if (isReleasePending)
			{
				DPStarterLogHelper.Log("Release is already pending.");
			}
			else
			{
				DPStarterLogHelper.Log("Trying to release.");
				isReleasePending = true;
				StartCoroutine(ReleaseRoutine());
			}
		}

		private System.Collections.IEnumerator ReleaseRoutine()
		{
			if (state != DPStarterState.Idle)
			{
				yield return null;
			}

			DPStarterLogHelper.Log("Releasing.");
			state = DPStarterState.Releasing;
			backgroundFader.FadeOut(1.6f, HandleOnBackgroundFadeOutComplete);

			if (OnReleaseStart != null)
			{
				OnReleaseStart();
			}
		}

		private void HandleOnBackgroundFadeOutComplete()
		{
			DPStarterLogHelper.Log("Background fade out complete.");
			// Removing before adding leaves exactly one subscription if this runs more than once.
			SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
			SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
			SceneManager.UnloadSceneAsync(typeof(DPStarter).Name);
		}

		/// <summary>
		/// This handler is static, like onReleaseComplete, so neither depends on this instance
		/// surviving the unload.
		/// </summary>
		private static void SceneManager_sceneUnloaded(Scene scene)
		{
			if (scene.name == typeof(DPStarter).Name)
			{
				SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
				DPStarterLogHelper.Log("Release complete.");

				if (onReleaseComplete != null)
				{
					onReleaseComplete();
					// Cleared after the call, so each subscriber is invoked for one release only.
					onReleaseComplete = null;
				}
			}
		}

		private enum DPStarterState
		{
			Idle,
			Busy,
			Releasing
		}

		[SerializeField]
		private EventSystem eventSystem;

		[SerializeField]
		private AudioListener audioListener;

		[SerializeField]
		private DPStarterPlayer player;

		[SerializeField]
		private DPStarterFader backgroundFader;

		[SerializeField]
		private DPStarterBuildPlatformSpecification buildPlatformSpecification;

		private static DPStarter instance;
		private DPStarterState state;
		private bool isReleasePending;
		private static Action onReleaseComplete;
	}
}
