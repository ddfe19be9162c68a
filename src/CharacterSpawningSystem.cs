using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


/// <summary>
/// Keeps up to MaxCharacters visitors on screen, avoiding repeats until every prefab path has been
/// used once.
/// </summary>
public class CharacterSpawningSystem : SystemBehaviour
{
	[SerializeField]
	List<string> CharacterPrefabPaths = new List<string>();

	[SerializeField]
	List<GameObject> SelectedPrefabs = new List<GameObject>();

	[SerializeField]
	List<GameObject> SpawnedCharacters = new List<GameObject>();

	[SerializeField]
	List<Transform> SpawnPositions = new List<Transform>();
	int SpawnIndex = 0;
	GameObject PreviousPrefab = null;

	[SerializeField]
	int MaxCharacters = 4;

	[Inject]
	public QualitySettingsSystem QualitySettingsSystem {get; set;}

	[SerializeField]
	ParticleSystem BipKnockParticles;

	[SerializeField]
	ParticleSystem HoopaKnockParticles;

	[SerializeField]
	ParticleSystem MooKnockParticles;

	[SerializeField]
	ParticleSystem OletteKnockParticles;

	IGroup Characters;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		Characters = CreateGroup( new[] { 
			typeof(ViewComponent), 
			typeof(CharacterComponent), 
			typeof(WalkerComponent)
		});
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		QualitySettingsSystem.Performance
			.DistinctUntilChanged()
			.StartWith(QualitySettingsSystem.Performance.Value)
			.Subscribe( performance => {
				// Devices below Mid performance get 2 characters, the rest 4.
				MaxCharacters = performance < DevicePerformance.Medium ? 2 : 4;

				int diff = SpawnedCharacters.Count - MaxCharacters;
				// Only missing characters are spawned here; a surplus is removed as characters
				// finish leaving.
				if (diff < 0) {
					// Spawn missing characters.
					for (int i = 0; i < -diff; i++) {
						SpawnCharacter();
					}
				}
			} ).AddTo(Disposer);

		Characters.OnAdd().Subscribe(entity => {
			var view = entity.GetComponent<ViewComponent>();
			var character = entity.GetComponent<CharacterComponent>();
			var walker = entity.GetComponent<WalkerComponent>();

			// Pairwise emits only from the second change, so the starting pair lets the first
			// change be compared too.
			character.State
				.Pairwise()
				.StartWith(new UniRx.Pair<CharacterState>(character.State.Value, character.State.Value))
				.DistinctUntilChanged()
				.Subscribe(statePair => {
					// A Leaving to Patrolling change marks a character that has left, which is the
					// point where the set rotates.
					if (statePair.Previous == CharacterState.Leaving && statePair.Current == CharacterState.Patrolling) {
						if (SpawnedCharacters.Count > MaxCharacters) {
							DespawnCharacter(view);
						}
						
						// If it's Mid-tier Device, we wanna ensure only 2 character at a time, so unbelievably this nested `if` is needed
						if (MaxCharacters == 2) {
							// With a cap of 2 the leaving character is always despawned, even when
							// the count is not above the cap, so a replacement is spawned below.
							DespawnCharacter(view);
						}
						
						if (SpawnedCharacters.Count < MaxCharacters) {
							SpawnCharacter();
						}
					}
				})
				.AddTo(Disposer)
				.AddTo(view.Disposer);
		}).AddTo(Disposer);
	}

	/// <summary>
	/// SelectedPrefabs holds the prefabs used since it was last cleared; it is not kept parallel to
	/// SpawnedCharacters, so DespawnCharacter does not rely on matching indices.
	/// </summary>
	void SpawnCharacter() {
		// Reset SelectedPrefabs after spawning all the Prefabs, or number of available CharactersPrefab for spawn is equal to SelectedPrefabs's. 
		if (SelectedPrefabs.Count == CharacterPrefabPaths.Count) {
			SelectedPrefabs.Clear();
		}
		
		// Choose newCharacterPrefab from all the CharacterPrefabs being Spawned (be a random)
		var newCharacterIndex = UnityEngine.Random.Range(0, CharacterPrefabPaths.Count);
		// Retrieve prefab from path with given Index
		var newCharacterPrefab = Resources.Load<GameObject>("Characters/" + CharacterPrefabPaths[newCharacterIndex]);

		// Respawn another character when newCharacterPrefab is any of the already spawned characters
		if ((newCharacterPrefab == PreviousPrefab && CharacterPrefabPaths.Count > 1) || SelectedPrefabs.Contains(newCharacterPrefab)) {
			// Retries until an unused prefab comes up, and with more than one path no prefab is
			// used twice in a row, even right after the history is cleared. With a single path
			// that prefab is allowed to repeat.
			SpawnCharacter();
		} else {

			// Update cached previous prefab
			PreviousPrefab = newCharacterPrefab;

			// Create GameObject from chosen Prefab
			var newCharacter = PrefabFactory.Instantiate(newCharacterPrefab, transform, true);

			// Move new character to the next available spawn point.
			if (SpawnIndex > SpawnPositions.Count - 1) {
				// Spawn points are reused in a round-robin, e.g. with 3 points the fourth
				// character takes point 0.
				SpawnIndex = 0;
			}
			newCharacter.transform.position = SpawnPositions[SpawnIndex].position;
			SpawnIndex++;

			// Add particles to character animations
			var characterComponent = newCharacter.GetComponent<CharacterComponent>();
			if (characterComponent.ID == CharacterID.Bip)
			{
				// Only the first particle event gets the knock particles for this character type.
				newCharacter.GetComponent<AnimationEvents>().ParticleEvents[0].ParticleSystems.Add(
					BipKnockParticles
				);
			}
			if (characterComponent.ID == CharacterID.Hoopa)
			{
				newCharacter.GetComponent<AnimationEvents>().ParticleEvents[0].ParticleSystems.Add(
					HoopaKnockParticles
				);
			}
			if (characterComponent.ID == CharacterID.Moo)
			{
				newCharacter.GetComponent<AnimationEvents>().ParticleEvents[0].ParticleSystems.Add(
					MooKnockParticles
				);
			}
			if (characterComponent.ID == CharacterID.Olette)
			{
				newCharacter.GetComponent<AnimationEvents>().ParticleEvents[0].ParticleSystems.Add(
					OletteKnockParticles
				);
			}

			// Add new character to characters array
			SpawnedCharacters.Add(newCharacter);
			// Add new character prefab to selected array
			SelectedPrefabs.Add(newCharacterPrefab);
		}
	}

	void DespawnCharacter(ViewComponent view)
	{
		// The first view transform is taken to be the spawned root object, because it is looked up
		// in SpawnedCharacters.
		var characterTransform = view.Transforms[0];
		
		// Get index of selected character gameObject from characters array
		var index = SpawnedCharacters.IndexOf(characterTransform.gameObject);
		// Character was already despawned
		if (index < 0) {
			// Returning here covers a second despawn of the same view, e.g. both checks in the
			// Leaving handler calling this.
			return;
		}
		// Get prefab of characred gameObject at "index" from selected array
		var prefab = index < SelectedPrefabs.Count ? SelectedPrefabs[index] : null;
		// Remove gameObject from characters array
		SpawnedCharacters.RemoveAt(index);
		// Detroy characterGameObject created from prefab
		Destroy(characterTransform.gameObject);
		Resources.UnloadUnusedAssets();
	}
}
