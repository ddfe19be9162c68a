/*
 * Pools particle effects and plays one where each slice is made. When a recipe starts, every
 * prefab in WarmupParticles gets five inactive clones under this transform, or its existing clones
 * are deactivated. On a SlicedDataEvent, the first pooled clone with a ParticleSystem is taken
 * out, colored, placed on the cut plane and played. It is then tracked in ActiveParticles until
 * Update sees it stop and returns it to the pool. When the camera is idle on the Cleaning target,
 * the children are destroyed and all tracking is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class SliceVFXSystem : SystemBehaviour
{
	private const int WarmUpCount = 5;

	public GameObject[] WarmupParticles = new GameObject[0];

	/// <summary>
	/// Keyed by prefab; each value lists inactive clones ready for use.
	/// </summary>
	private Dictionary<GameObject, List<GameObject>> Pool = new Dictionary<GameObject, List<GameObject>>();

	private CompositeDisposable CutDisposer = new CompositeDisposable();

	/// <summary>
	/// Reused as the out target of TryGetValue, so it refers to the pool's own list, not a copy.
	/// </summary>
	private List<GameObject> SelectedCutParticles = new List<GameObject>();
	private List<GameObject> RemoveCutParticles = new List<GameObject>();

	/// <summary>
	/// Keyed by prefab; holds clones currently playing, so Update can return them to Pool.
	/// </summary>
	private Dictionary<GameObject, List<ParticleSystem>> ActiveParticles = new Dictionary<GameObject, List<ParticleSystem>>();
	private List<ParticleSystem> RemoveDisactiveParticles = new List<ParticleSystem>();

	private List<GameObject> RemoveUnusedParticleKeys = new List<GameObject>();

	[Inject]
	private StreamSystem StreamSystem { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

	}

	public override void OnEnable()
	{
		base.OnEnable();

		StreamSystem.CameraStream.Subscribe(cc =>
		{
			// Resets only when the camera is both on Cleaning and Idle.
			if (cc.CameraTarget.Value.Type != CameraTargetTag.Cleaning || (cc.State.Value != CameraState.Idle))
			{
				return;
			}

			CutDisposer.Clear();

			ActiveParticles.Clear();
			RemoveDisactiveParticles.Clear();

			RemoveUnusedParticleKeys.Clear();
			var keysToRemove = new List<GameObject>();

			for (var t = 0; t < transform.childCount; t++)
			{
				keysToRemove.Add(transform.GetChild(t).gameObject);
			}

			StartCoroutine(DestroyUtilities.Destroy(keysToRemove));

			StartCoroutine(DestroyUtilities.Destroy(Pool.Values.ToList()));

			Pool.Clear();
		}).AddTo(Disposer);

		StreamSystem.RecipeStartedAndFaded
		.Where(e => e != null)
		.Subscribe(e =>
		{
			var recipeComponent = e.GetComponent<RecipeTagComponent>();

			CutDisposer.Clear();

			foreach (var particle in WarmupParticles)
			{
				if (!Pool.ContainsKey(particle))
				{
					var list = !Pool.ContainsKey(particle) ? new List<GameObject>() : Pool[particle];

					for (var i = 0; i < WarmUpCount; ++i)
					{
						var clone = PrefabFactory.Instantiate(particle, transform, true);

						clone.SetActive(false);
						list.Add(clone);
					}

					Pool.Add(particle, list);
				}
				else
				{
					foreach (var item in Pool[particle])
					{
						if (item != null)
						{
							item.SetActive(false);
						}
					}
				}
			}
		})
		.AddTo(Disposer);

		EventSystem.OnEvent<SlicedDataEvent>()
		.Subscribe(e =>
		{
			var slice = e.Entity.GetComponent<SliceComponent>();
			var render = e.Entity.GetComponent<MeshRenderer>();
			var particle = slice.Particle;

			if (particle != null)
			{
				ParticleSystem tempParticle = null;

				// Removals below change the pool list itself.
				if (Pool.TryGetValue(particle.gameObject, out SelectedCutParticles))
				{
					foreach (var go in SelectedCutParticles)
					{
						if (go != null)
						{
							tempParticle = go.GetComponent<ParticleSystem>();

							if (tempParticle != null)
							{
								break;
							}
						}
						// Entries skipped before the chosen one (null or lacking a ParticleSystem)
						// are queued for removal. The break skips the chosen one. Example: pool
						// [null, A] drops null and picks A.
						RemoveCutParticles.Add(go);
					}

					foreach (var go in RemoveCutParticles)
					{
						SelectedCutParticles.Remove(go);
					}
					RemoveCutParticles.Clear();

					if (tempParticle != null)
					{
						// Signed distance from the cut plane to the renderer centre. Subtracting
						// normal times this distance below puts the effect on the plane.
						var dist = e.Data.Plane.GetDistanceToPoint(render.bounds.center);

						if (e.Entity.HasComponent<ColorComponent>())
						{
							var color = tempParticle.GetComponent<ParticleColorComponent>();
							var colorEntity = e.Entity.GetComponent<ColorComponent>().SliceColor;
							if (color != null)
							{
								color.Color.Value = new MinMaxGradient(colorEntity);
							}
						}

						tempParticle.gameObject.SetActive(true);

						// Taken out of the pool so it cannot be picked again until Update returns
						// it.
						SelectedCutParticles.Remove(tempParticle.gameObject);
						Pool[particle.gameObject] = SelectedCutParticles;

						tempParticle.transform.position = render.bounds.center - (e.Data.Plane.normal * dist);
						// Faces along the edge from vertex 2 to vertex 1, flattened onto the
						// horizontal plane.
						tempParticle.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(e.Data.Vertices[1] - e.Data.Vertices[2], Vector3.up).normalized, Vector3.up);
						tempParticle.Play();

						if (ActiveParticles.ContainsKey(particle.gameObject))
						{
							ActiveParticles[particle.gameObject].Add(tempParticle);
						}
						else
						{
							ActiveParticles.Add(particle.gameObject, new List<ParticleSystem>() { tempParticle });
						}
					}
				}
			}
		}).AddTo(Disposer);
	}

	// UPDATE!!!
	void Update()
	{
		if (ActiveParticles.Count > 0)
		{
			foreach (var item in ActiveParticles.Keys)
			{
				var list = ActiveParticles[item];
				if (list.Count == 0)
				{
					// Empty keys are queued and removed after the loop, because the dictionary
					// cannot change while its keys are enumerated.
					RemoveUnusedParticleKeys.Add(item);
					continue;
				}

				foreach (var e in list)
				{
					if (!e.isPlaying)
					{
						RemoveDisactiveParticles.Add(e);
					}
				}

				// Stopped particles are deactivated and returned to the pool. Removing them after
				// the inner loop avoids changing the list mid-enumeration.
				foreach (var e in RemoveDisactiveParticles)
				{
					e.gameObject.SetActive(false);
					Pool[item].Add(e.gameObject);
					ActiveParticles[item].Remove(e);
				}

				RemoveDisactiveParticles.Clear();
			}
		}

		if (RemoveUnusedParticleKeys.Count > 0)
		{
			foreach (var item in RemoveUnusedParticleKeys)
			{
				// Rechecks, so a key is dropped only if it is still present and still empty.
				if (ActiveParticles.ContainsKey(item) && ActiveParticles[item].Count <= 0)
				{
					ActiveParticles.Remove(item);
				}
			}

			RemoveUnusedParticleKeys.Clear();
		}
	}
}
