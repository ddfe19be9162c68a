/*
 * Keeps one audio prefab instance per character in step with restaurant and recipe events,
 * destroying the old instance and loading a main-room or fridge prefab from Resources. The latest
 * customer from CustomerStream is remembered, so when a recipe starts only that seated customer
 * gets fridge audio, and a restart or completion gives every seated customer main audio again.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;


public class CharacterAudioSystem : SystemBehaviour
{
	const string MainAudioPathSuffix = "MainAudio";
	const string FridgeAudioPathSuffix = "FridgeAudio";

	[Inject]
	StreamSystem StreamSystem { get; set; }

	[Inject]
	SeatedCustomers SeatedCustomers { get; set; }

	public override void OnEnable()
	{
		// Shared by every closure below. It stays null until CustomerStream emits, and while it is
		// null no seated customer gets fridge audio when a recipe starts.
		IEntity orderingCustomer = null;

		StreamSystem.CustomerStream
			.DistinctUntilChanged()
			.Subscribe(e => orderingCustomer = e)
			.AddTo(Disposer);
		
		EventSystem.OnEvent<CharacterPreEnteredRestaurantEvent>().Subscribe(evt =>
		{
			var character = evt.Character.GetComponent<CharacterComponent>();
			// Clears audio left from an earlier visit before a new one is spawned.
			// UnloadUnusedAssets then lets Unity release assets that nothing references any more.
			if (character.AudioInstance != null)
			{
				Destroy(character.AudioInstance);
				character.AudioInstance = null;
				Resources.UnloadUnusedAssets();
			}

			// Spawning waits one frame because Unity carries out Destroy at the end of the frame.
			// The subscription is added to both disposers, so disabling this system or disposing
			// the character cancels a pending spawn.
			Observable.NextFrame().Subscribe(_1 =>
			{
				// The path is the object name without Unity's clone marker, plus a suffix:
				// "Bip(Clone)" becomes "BipMainAudio".
				var audioPath = character.name.Replace("(Clone)", string.Empty) + MainAudioPathSuffix;
				// Spawn character's main room audio instance
				character.AudioInstance = PrefabFactory.Instantiate(
					Resources.Load<GameObject> (audioPath),
					character.transform,
					true
				);
			}).AddTo(Disposer).AddTo(character.Disposer);
		}).AddTo(Disposer);
		

		EventSystem.OnEvent<CharacterExitedRestaurantEvent>().Subscribe(evt =>
		{
			var character = evt.Character.GetComponent<CharacterComponent>();
			if (character.AudioInstance != null)
			{
				Destroy(character.AudioInstance);
				character.AudioInstance = null;
				Resources.UnloadUnusedAssets();
			}
		}).AddTo(Disposer);
		
		
		// Null signals are skipped. Every seated customer loses its audio, and only the one equal
		// by reference to orderingCustomer gets the fridge prefab a frame later.
		StreamSystem.RecipeStartedAndFaded.Where(e => e != null).Subscribe(_ =>
		{
			foreach (var seated in SeatedCustomers.Entities)
			{
				var character = seated.GetComponent<CharacterComponent>();
				if (character.AudioInstance != null)
				{
					Destroy(character.AudioInstance);
					character.AudioInstance = null;
					Resources.UnloadUnusedAssets();
				}

				if (seated != orderingCustomer)
					continue;

				Observable.NextFrame().Subscribe(_1 =>
				{
					var audioPath = character.name.Replace("(Clone)", string.Empty) + FridgeAudioPathSuffix;
					character.AudioInstance = PrefabFactory.Instantiate(
						Resources.Load<GameObject> (audioPath),
						character.transform,
						true
					);
				}).AddTo(Disposer).AddTo(character.Disposer);
			}
		}).AddTo(Disposer);

		
		// Restart and completion are handled alike: each seated customer's instance, fridge or
		// main, is replaced with main audio on the next frame.
		StreamSystem.RecipeRestartedAndFaded.Merge(
			StreamSystem.RecipeCompletedAndFaded
		).Where(e => e != null).Subscribe(_ =>
		{
			foreach (var seated in SeatedCustomers.Entities)
			{
				var character = seated.GetComponent<CharacterComponent>();
				if (character.AudioInstance != null)
				{
					Destroy(character.AudioInstance);
					character.AudioInstance = null;
					Resources.UnloadUnusedAssets();
				}

				Observable.NextFrame().Subscribe(_1 =>
				{
					var audioPath = character.name.Replace("(Clone)", string.Empty) + MainAudioPathSuffix;
					// Spawn character's main room audio instance
					character.AudioInstance = PrefabFactory.Instantiate(
						Resources.Load<GameObject> (audioPath),
						character.transform,
						true
					);
				}).AddTo(Disposer).AddTo(character.Disposer);
			}
		}).AddTo(Disposer);
	}
}
