/*
 * Empties the blender into a free inventory slot, either when the accept button is clicked with
 * liquid inside or when the camera finishes moving away from the blender. The latest camera,
 * blender and mush-template entities are combined, and for each combination a merged stream of
 * exit requests carries whether the blender should end up open (accept) or closed (camera
 * leaving). If the blade is stopped, an empty inventory exists and target capacity is positive,
 * mush portions are spawned at the blade, published in an ExitBlenderEvent, and the absorbed items
 * are cleared. After each request the blender's speed, capacity, colour and open state are reset.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

/// <summary>
/// Event carrying the portions spawned on exit, the inventory that receives them and the prefab
/// they were made from.
/// </summary>
public class ExitBlenderEvent
{
	public IEntity[] Entities;

	public IEntity Inventory;

	public GameObject MushPrefab;

	public ExitBlenderEvent(IEntity inventory, IEntity[] mushs, GameObject mushPrefab)
	{
		Entities = mushs;
		Inventory = inventory;
		MushPrefab = mushPrefab;
	}
}

public class ExitBlenderSystem : SystemBehaviour
{
	private IGroup BlenderEntities;
	private IGroup MushEntities;

	/// <summary>
	/// Scratch list reused for each exit: filled with portion entities, copied into the event, then
	/// cleared.
	/// </summary>
	private List<IEntity> MushList = new List<IEntity>();
	
	[Inject]
	public InventoryEntities InventoryEntities { get; set; }

	[Inject]
	public StageToggleEntities StageToggleEntities { get; set; }
	
	[Inject]
	public CameraEntities CameraEntities { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		BlenderEntities = CreateGroup(typeof(BlenderComponent));
		MushEntities = CreateGroup(typeof(BlenderMushComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();
		int liquidColorID = Shader.PropertyToID("_Color1");
		// Fired once the camera has finished leaving the blender; merged with accept clicks below.
		ReactiveCommand onExitBlenderTarget = new ReactiveCommand();
		// Once all three groups have produced an entity, CombineLatest runs the selector again
		// whenever any of them gains another, so each new combination adds a further set of
		// subscriptions. The selector returns true only so that Subscribe has a value to drive;
		// its work is done through side effects.
		CameraEntities.OnAdd().CombineLatest(BlenderEntities.OnAdd(), MushEntities.OnAdd(), delegate(IEntity cameraEntity, IEntity blenderEntity, IEntity mushEntity)
		{
			CameraComponent cameraComponent = cameraEntity.GetComponent<CameraComponent>();
			BlenderComponent blenderComponent = blenderEntity.GetComponent<BlenderComponent>();
			BlenderMushComponent mushComponent = mushEntity.GetComponent<BlenderMushComponent>();
			AbsorbComponent blenderAbsorb = blenderComponent.gameObject.GetComponentInChildren<AbsorbComponent>();

			// Accept clicks map to true and camera exits map to false; the value becomes IsOpen at
			// the end of the handler.
			var exitRequests = Observable.Merge(from _ in EventSystem.OnEvent<AcceptButtonClicked>()
				where blenderComponent.CurrentCapacity.Value > 0f
				select _ into _
				select true, from _ in onExitBlenderTarget
				select false);
			SerialDisposable exitOnIdle = new SerialDisposable().AddTo(base.Disposer).AddTo(cameraComponent.Disposer);
			// Reacts only when the camera target changes from the blender to something else.
			cameraComponent.CameraTarget.DistinctUntilChanged().Pairwise()
				.Where((Pair<CameraTarget> c) => c.Previous.Type == CameraTargetTag.Blender && 
				                                 c.Current.Type != CameraTargetTag.Blender).Subscribe(delegate(Pair<CameraTarget> unused)
			{
				// This inner subscription is made again on every move away from the blender; it
				// replaces any earlier one and fires once on the next idle.
				exitOnIdle.Disposable = cameraComponent.State.DistinctUntilChanged().Pairwise()
					.Where((Pair<CameraState> s) => s.Previous == CameraState.Transitioning && s.Current == CameraState.Idle).Take(1).Subscribe(delegate
				{
					onExitBlenderTarget.Execute();
				});
			}).AddTo(base.Disposer)
				.AddTo(cameraComponent.Disposer);

			exitRequests.Subscribe(delegate(bool isOpen)
			{
				// While the blade is still running nothing is spawned, but the reset below still
				// runs and sets the speed to zero.
				if (blenderComponent.Speed.Value == 0f)
				{
					// A free inventory has no container, no item prefab and no serialized items;
					// the first one found receives the portions.
					IEntity inventoryEntity = InventoryEntities.Entities.Where((IEntity y) => y.GetComponent<InventoryComponent>().ItemContainer.Value == null && y.GetComponent<InventoryComponent>().ItemPrefab.Value == null && y.GetComponent<InventoryComponent>().SerializedItems.Count <= 0).FirstOrDefault();
					if (inventoryEntity != null && blenderComponent.TargetCapacity > 0f)
					{
						InventoryComponent inventoryComponent = inventoryEntity.GetComponent<InventoryComponent>();
						// Same portion count rule as the drag path: one per food without mush
						// pieces, plus one per mush piece.
						int mushCount = 0;
						foreach (OutsideFoodComponent outsideFood in blenderComponent.OutsideFoodComponentCollection)
						{
							bool hasMush = false;
							foreach (IEntity piece in outsideFood.Pieces)
							{
								if (piece.GetComponent<FoodTypeComponent>().Type == FoodType.Mush)
								{
									hasMush = true;
									mushCount++;
								}
							}
							if (!hasMush)
							{
								mushCount++;
							}
						}
						for (int i = 0; i < mushCount; i++)
						{
							GameObject mushObject = base.PrefabFactory.Instantiate(mushComponent.Prefab, null, true);
							// The colour is read from the liquid material rather than from
							// targetColor.
							mushObject.GetComponent<ColorComponent>().BlenderColor.Value = blenderComponent.liquidRenderer.sharedMaterial.GetColor(liquidColorID);
							SliceComponent slice = mushObject.GetComponent<SliceComponent>();
							VolumeComponent volume = mushObject.GetComponent<VolumeComponent>();
							slice.Volume.Value = blenderComponent.CurrentCapacity.Value / mushCount;
							volume.MaxVolume = slice.Volume.Value;
							List<FoodType> foodTypes = mushObject.GetComponent<FoodTypeCollection>().FoodTypes;
							foreach (GameObject absorbed in blenderAbsorb.Items)
							{
								if (!foodTypes.Contains(absorbed.GetComponent<FoodTypeComponent>().Type))
								{
									foodTypes.Add(absorbed.GetComponent<FoodTypeComponent>().Type);
								}
							}
							if (blenderComponent.MushInsideList.Count != 0)
							{
								foodTypes.AddRange(blenderComponent.MushInsideList);
							}
							// Portions start at the blade on the ignore-physics layer with
							// kinematic bodies, so they neither fall nor collide before the
							// receiver handles them.
							mushObject.layer = LayerUtilities.IgnorePhysicsLayer;
							mushObject.transform.position = blenderComponent.bladeTransform.position;
							IEntity entity = mushObject.GetComponent<EntityBehaviour>().Entity;
							entity.GetComponent<Rigidbody>().isKinematic = true;
							MushList.Add(entity);
						}
						inventoryComponent.Intact.Value = true;
						EventSystem.Publish(new ExitBlenderEvent(inventoryEntity, MushList.ToArray(), mushComponent.Prefab));
						blenderComponent.OutsideFoodComponentCollection.Clear();
						// The list is cleared only after the event is built, since ToArray copies
						// it.
						MushList.Clear();
						while (blenderAbsorb.Items.Count > 0)
						{
							// An absorbed item whose transform is the first view transform of a
							// piece in some inventory's container is only removed from the list,
							// not destroyed.
							if (!InventoryEntities.Entities.Any((IEntity e) => e.GetComponent<InventoryComponent>().ItemContainer.Value != null && e.GetComponent<InventoryComponent>().ItemContainer.Value.Pieces.Select((IEntity p) => p.GetComponent<ViewComponent>().Transforms[0]).Contains(blenderAbsorb.Items[0].transform)))
							{
								Object.Destroy(blenderAbsorb.Items[0]);
							}
							blenderAbsorb.Items.RemoveAt(0);
						}
						blenderComponent.MushInsideList.Clear();
					}
				}
				// The reset runs whether or not portions were made, and the liquid colour is given
				// zero alpha.
				blenderComponent.Speed.Value = 0f;
				blenderComponent.CurrentCapacity.Value = 0f;
				blenderComponent.TargetCapacity = 0f;
				blenderComponent.targetColor = new Color(0f, 0f, 0f, 1f);
				blenderComponent.liquidRenderer.sharedMaterial.SetColor(liquidColorID, new Color(1f, 1f, 1f, 0f));
				blenderComponent.IsOpen.Value = isOpen;
			}).AddTo(base.Disposer).AddTo(cameraComponent.Disposer);
			return true;
		}).Subscribe().AddTo(base.Disposer);
	}
}
