/*
 * Publishes CutToTheLimit when the item being sliced cannot usefully be cut further. The current
 * device performance level sets a piece-count limit. Once a camera and a knife exist, the code
 * watches each inventory entity's item container. While an item is present and the camera targets
 * Slice, it listens to volume changes of that item's pieces, at most once per frame. The knife
 * type then picks the test: slicers and graters use the cut state on each piece, and other knives
 * use the piece count or the minimum volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;

public class SliceDoneSystem : SystemBehaviour
{
	public IGroup KnifeEntities;

	/// <summary>
	/// Piece limit for each performance level: 5 on VeryLow and Low, 8 otherwise.
	/// </summary>
	private static Dictionary<DevicePerformance, int> MaxCounts = new Dictionary<DevicePerformance, int>()
	{
		{ DevicePerformance.VeryLow, 5 },
		{ DevicePerformance.Low, 5 },
		{ DevicePerformance.Medium, 8 },
		{ DevicePerformance.High, 8 },
		{ DevicePerformance.VeryHigh, 8 }
	};

	/// <summary>
	/// Serialized default; overwritten as soon as the system is enabled.
	/// </summary>
	[SerializeField]
	private int MaxCount = 8;

	[Inject]
	public QualitySettingsSystem QualitySettingsSystem { get; set; }

	[Inject]
	public CameraEntities CameraEntities { get; set; }

	[Inject]
	public InventoryEntities InventoryEntities { get; set; }

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		KnifeEntities = CreateGroup(typeof(KnifeComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// StartWith pushes the current level so MaxCount is set right away. A level missing from
		// MaxCounts would throw KeyNotFoundException.
		QualitySettingsSystem.Performance
		.DistinctUntilChanged()
		.StartWith(QualitySettingsSystem.Performance.Value)
		.Subscribe(performance => MaxCount = MaxCounts[performance])
		.AddTo(Disposer);

		// CombineLatest fires again whenever a camera or knife is added; a camera entity is wired
		// only on its first pairing, so a second knife does not subscribe everything again.
		var wiredCameras = new HashSet<object>();
		CameraEntities.OnAdd()
		.CombineLatest(KnifeEntities.OnAdd(), (cameraEntity, knifeEntity) =>
		{
			// The selector's return value is discarded by the empty Subscribe below; only its side
			// effects matter.
			if (!wiredCameras.Add(cameraEntity)) return false;
			var cameraComponent = cameraEntity.GetComponent<CameraComponent>();
			var knifeComponent = knifeEntity.GetComponent<KnifeComponent>();

			InventoryEntities.OnAdd()
			.Subscribe(inventoryEntity =>
			{
				var inventoryComponent = inventoryEntity.GetComponent<InventoryComponent>();

				// Holds the volume subscriptions for this inventory. It is cleared when the
				// container empties or the camera is off Slice, so stale items stop publishing.
				var sliceDisposer = new CompositeDisposable();

				inventoryComponent.ItemContainer
				.DistinctUntilChanged()
				.Subscribe(i =>
				{
					// The camera target is read only when the container value changes; a later
					// camera switch alone does not start or stop listening.
					if (i != null && cameraComponent.CameraTarget.Value.Type == CameraTargetTag.Slice)
					{
						EventSystem.OnEvent<IngredientVolumeChanged>()
						.Where(e => i.Pieces.Contains(e.Entity))
						.ThrottleFrame(1)
						.Subscribe(_ =>
						{
							if (knifeComponent.Type.Value == KnifeType.Slicer || knifeComponent.Type.Value == KnifeType.Grater)
							{
								// Done when every piece is either already a slice or has no cuts
								// left.
								if (i.Pieces.Select(x => x.GetComponent<FixedSliceableComponent>()).All(x => x.IsSlice || x.RemainingCut <= 0))
								{
									EventSystem.Publish(new CutToTheLimit(i));
								}
							}
							else if (i.Pieces.Count >= MaxCount || i.Pieces.Select(x => x.GetComponent<SliceComponent>()).All(x => x.Volume.Value <= x.minSize))
							{
								EventSystem.Publish(new CutToTheLimit(i));
							}
						})
						.AddTo(Disposer)
						.AddTo(cameraComponent.Disposer)
						.AddTo(inventoryComponent.Disposer)
						.AddTo(sliceDisposer);
					}
					else
					{
						sliceDisposer.Clear();
					}
				})
				.AddTo(Disposer)
				.AddTo(cameraComponent.Disposer)
				.AddTo(inventoryComponent.Disposer);
			})
			.AddTo(Disposer)
			.AddTo(cameraComponent.Disposer);

			return true;
		})
		.Subscribe()
		.AddTo(Disposer);
	}
}
