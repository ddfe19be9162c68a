/*
 * Turns a full, stopped blender into draggable mush portions and hands them to the inventory slot
 * under the pointer when the drag ends. When a blender entity appears, the system takes its absorb
 * child and wires each draggable mush entity and each inventory entity to that blender. Beginning
 * a drag spawns the portions and zeroes the blender's capacity. Ending the drag either publishes
 * the portions to the hovered inventory or destroys them and restores the capacity. The fields
 * ingredient, IngredientList and InventoryEntity are shared by these handlers and carry state from
 * drag start to drag end.
 */
using AlphaECS;
using AlphaECS.Unity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class DragBlenderMushSystem : SystemBehaviour
{
	/// <summary>
	/// Last portion spawned in the current drag; a non-null value marks a drag in progress and
	/// gates the end-drag and pointer handlers.
	/// </summary>
	private GameObject ingredient;
	/// <summary>
	/// Inventory under the pointer during a drag, or null; set by the pointer enter and exit
	/// handlers and read when the drag ends.
	/// </summary>
	private ReactiveProperty<IEntity> InventoryEntity = new ReactiveProperty<IEntity>();
	private List<GameObject> IngredientList = new List<GameObject>();
	/// <summary>
	/// Absorb child of the most recently added blender; its Items supply the food types given to
	/// each portion.
	/// </summary>
	private AbsorbComponent absorbComponent;

	[Inject]
	public InventoryEntities InventoryEntities { get; set; }

	private IGroup BlenderEntities;
	private IGroup MushEntities;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		BlenderEntities = CreateGroup(typeof(BlenderComponent));
		MushEntities = CreateGroup(typeof(BlenderMushComponent), typeof(DragComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();
		int liquidColorID = Shader.PropertyToID("_Color1");
		BlenderEntities.OnAdd().Subscribe(delegate(IEntity entity)
		{
			BlenderComponent blender = entity.GetComponent<BlenderComponent>();
			absorbComponent = blender.GetComponentInChildren<AbsorbComponent>();
			// Mush subscriptions are made inside the blender handler, so each one closes over this
			// blender and is also disposed with it.
			MushEntities.OnAdd().Subscribe(delegate(IEntity mushEntity)
			{
				// Capacity saved at drag start so that a failed drop can put it back.
				float lastCapacity = 0f;
				BlenderMushComponent mushComponent = mushEntity.GetComponent<BlenderMushComponent>();
				DragComponent dragComponent = mushEntity.GetComponent<DragComponent>();
				(from _ in mushComponent.OnBeginDragAsObservable()
					where mushComponent.Prefab != null && blender.Percent.Value >= 1f && blender.Speed.Value <= 0f
					select _).Subscribe(delegate
				{
					IngredientList.Clear();
					blender.liquidRenderer.sharedMaterial.SetColor(liquidColorID, blender.targetColor);
					// One portion for each outside food that has no mush pieces, plus one for each
					// mush piece. Example: foods with pieces [Mush, Mush] and [Apple] give 2 + 1 =
					// 3 portions.
					int mushCount = 0;
					foreach (OutsideFoodComponent outsideFood in blender.OutsideFoodComponentCollection)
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
						mushObject.GetComponent<ColorComponent>().BlenderColor.Value = blender.targetColor;
						mushObject.GetComponent<MeshRenderer>().material.color = blender.targetColor;
						SliceComponent slice = mushObject.GetComponent<SliceComponent>();
						VolumeComponent volume = mushObject.GetComponent<VolumeComponent>();
						// The current capacity is split evenly, so 1.5 across 3 portions gives 0.5
						// each, which also becomes each portion's max volume.
						slice.Volume.Value = blender.CurrentCapacity.Value / mushCount;
						volume.MaxVolume = slice.Volume.Value;
						mushObject.transform.position = dragComponent.Position;
						List<FoodType> foodTypes = mushObject.GetComponent<FoodTypeCollection>().FoodTypes;
						foreach (GameObject absorbed in absorbComponent.Items)
						{
							if (!foodTypes.Contains(absorbed.GetComponent<FoodTypeComponent>().Type))
							{
								foodTypes.Add(absorbed.GetComponent<FoodTypeComponent>().Type);
							}
						}
						if (blender.MushInsideList.Count != 0)
						{
							// AddRange does not skip duplicates, unlike the absorbed-item loop
							// above.
							foodTypes.AddRange(blender.MushInsideList);
						}
						IngredientList.Add(mushObject);
						ingredient = mushObject;
					}
					// Only the last spawned portion becomes the drag target; the others stay in
					// IngredientList and travel with the published event.
					dragComponent.Target.Value = ingredient;
					// TargetCapacity is saved here, and a failed drop restores both
					// CurrentCapacity and TargetCapacity from it.
					lastCapacity = blender.TargetCapacity;
					blender.CurrentCapacity.Value = 0f;
					blender.TargetCapacity = 0f;
				}).AddTo(base.Disposer).AddTo(mushComponent.Disposer)
					.AddTo(blender.Disposer);
				mushComponent.OnEndDragAsObservable().Where(_ => ingredient != null).Subscribe(delegate
				{
					if (!TryAddMushToInventory(blender, dragComponent, mushComponent))
					{
						// On a failed drop the capacity comes back, Percent is set to full so the
						// begin-drag filter passes again, and all spawned portions are destroyed.
						blender.CurrentCapacity.Value = lastCapacity;
						blender.TargetCapacity = lastCapacity;
						blender.Percent.Value = 1f;
						foreach (GameObject portion in IngredientList)
						{
							Object.Destroy(portion);
						}
						IngredientList.Clear();
						ingredient = null;
					}
					else
					{
						blender.targetColor = new Color(0f, 0f, 0f, 1f);
						blender.OutsideFoodComponentCollection.Clear();
					}
				}).AddTo(base.Disposer)
					.AddTo(mushComponent.Disposer)
					.AddTo(blender.Disposer);
				// The drag component may release only while an inventory is hovered.
				InventoryEntity.DistinctUntilChanged().Subscribe(delegate(IEntity hoveredInventory)
				{
					dragComponent.Release = hoveredInventory != null;
				}).AddTo(base.Disposer)
					.AddTo(mushComponent.Disposer)
					.AddTo(blender.Disposer);
			}).AddTo(base.Disposer)
				.AddTo(blender.Disposer);
			// Pointer handlers record the hovered inventory only while a drag is active; exit
			// clears it only when leaving the same inventory that was recorded.
			InventoryEntities.OnAdd().Subscribe(delegate(IEntity inventoryEntity)
			{
				InventoryComponent inventory = inventoryEntity.GetComponent<InventoryComponent>();
				(from _ in inventory.OnPointerEnterAsObservable()
					where ingredient != null
					select _).Subscribe(delegate
				{
					InventoryEntity.Value = inventoryEntity;
				}).AddTo(base.Disposer)
					.AddTo(inventory.Disposer)
					.AddTo(blender.Disposer);
				(from _ in inventory.OnPointerExitAsObservable()
					where ingredient != null && InventoryEntity.Value.GetComponent<InventoryComponent>() == inventory
					select _).Subscribe(delegate
				{
					InventoryEntity.Value = null;
				}).AddTo(base.Disposer)
					.AddTo(inventory.Disposer)
					.AddTo(blender.Disposer);
			}).AddTo(base.Disposer)
				.AddTo(blender.Disposer);
		}).AddTo(base.Disposer);
	}

	/// <summary>
	/// Returns false with no side effects when nothing is dragged or no inventory is hovered. On
	/// success it destroys and removes the absorbed items front to back, clears the blender's inner
	/// mush list, publishes AddMushToInventory with the entities of all spawned portions, and
	/// resets the drag state.
	/// </summary>
	private bool TryAddMushToInventory(BlenderComponent blender, DragComponent drag, BlenderMushComponent mush)
	{
		if (ingredient == null || InventoryEntity.Value == null)
		{
			return false;
		}
		while (absorbComponent.Items.Count > 0)
		{
			Object.Destroy(absorbComponent.Items[0].gameObject);
			absorbComponent.Items.RemoveAt(0);
		}
		blender.MushInsideList.Clear();
		EventSystem.Publish(new AddMushToInventory(InventoryEntity.Value, (from x in IngredientList
			select x.GetComponent<EntityBehaviour>().Entity).ToArray(), mush.Prefab));
		drag.Target.Value = null;
		InventoryEntity.Value = null;
		ingredient = null;
		return true;
	}
}
