/*
 * Arranges the child inventory items of each InventoryLayoutComponent into a grid, and keeps them
 * placed as the layout's settings and inventory change. When a layout joins the group, per-item
 * subscriptions add each item whose FoodType is in the current inventory to a shared list. A
 * merged stream of the layout's settings then sorts that list by Priority and assigns grid cells
 * and positions one frame later. Other per-item streams shift items by the layout's ColumnRow and
 * wrap their cell indices at the grid edges, and each placement pass ends by recomputing
 * ContentBounds.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using AlphaECS.Unity;
using AlphaECS;
using UniRx;


public class InventoryLayoutSystem : SystemBehaviour
{
	IGroup layoutComponents;
	Bounds Bounds;

	public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);
		layoutComponents = CreateGroup(typeof(InventoryLayoutComponent));
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// Every layout added while this system is enabled shares this one property, so an
		// inventory change on one layout also triggers a layout pass on all the others.
		var InventoryUpdater = new GlobalInventoryReactiveProperty();

		layoutComponents
			.OnAdd()
			.Subscribe(lc => {
				var layoutComponent = lc.GetComponent<InventoryLayoutComponent>();
				var inventoryList = new List<InventoryItemComponent>();
				var columnRow = Vector3.zero;

				// Each layout pass and each ColumnRow shift moves the layout back to this stored
				// position.
				layoutComponent.OriginalPosition = layoutComponent.transform.localPosition;

				layoutComponent.Inventory
					.DistinctUntilChanged()
					.Select(_ => true)
					.Subscribe(i => {
						// This subscription is made before the per-item ones, so the list is
						// emptied first and the item subscriptions then refill it for the new
						// inventory.
						inventoryList.Clear();

						if(i != InventoryUpdater.Value) {
							InventoryUpdater.Value = layoutComponent.Inventory.Value;
						}
					})
					.AddTo(Disposer)
					.AddTo(layoutComponent.Disposer);

				var inventoryItems = layoutComponent.GetComponentsInChildren<InventoryItemComponent>();

				// The one-frame delay lets the per-item inventory subscriptions finish rebuilding
				// inventoryList before the grid is laid out.
				Observable
					.Merge(
						layoutComponent.Columns.DistinctUntilChanged().Select(_ => true),
						layoutComponent.Constraint.DistinctUntilChanged().Select(_ => true),
						layoutComponent.Spacing.DistinctUntilChanged().Select(_ => true),
						layoutComponent.Offset.DistinctUntilChanged().Select(_ => true),
						layoutComponent.Inventory.DistinctUntilChanged().Select(_ => true),
						InventoryUpdater.DistinctUntilChanged().Select( _ => true)
					)
					.DelayFrame(1, FrameCountType.Update)
					.Where(_ => !layoutComponent.DisableLayoutControl)
					.Subscribe(unused => {
						layoutComponent.transform.localPosition = layoutComponent.OriginalPosition;
						// Sorting by Priority decides which item gets which cell in row-major
						// order.
						inventoryList = inventoryList.OrderBy(i => i.Priority).ToList();

						// With FixedColumnCount, the column count is derived from the row count.
						// For example, 7 items with 3 rows give Columns = ceil(7/3) = 3. Changing
						// Columns or Rows here can start another pass through the merged stream.
						if (layoutComponent.Constraint.Value == Constraint.FixedColumnCount) {
							layoutComponent.Columns.Value = (int)Mathf.Ceil((float)inventoryList.Count / layoutComponent.Rows.Value);
						} else if (layoutComponent.Constraint.Value == Constraint.FixedRowCount) {
							layoutComponent.Rows.Value = (int)Mathf.Ceil((float)inventoryList.Count / layoutComponent.Columns.Value);
						}

						for(var y = 0; y < layoutComponent.Rows.Value; y++) {
							for (var x = 0; x < layoutComponent.Columns.Value; x++) {
								// The cell index is x + y * Columns, so the last row may be only
								// partly filled. Cells past the item count are left empty.
								if(x + y * layoutComponent.Columns.Value < inventoryList.Count) {
									columnRow.x = x;
									columnRow.y = y;

									inventoryList[x + y * layoutComponent.Columns.Value].ColumnRow.Value = columnRow;
									inventoryList[x + y * layoutComponent.Columns.Value].transform.localPosition = new Vector3(x * layoutComponent.Spacing.Value.x + layoutComponent.Offset.Value.x, y * layoutComponent.Spacing.Value.y + layoutComponent.Offset.Value.y, layoutComponent.Offset.Value.z);
								}
							}
						}

						// Items that are not in the current inventory are stacked on the first
						// placed item's position instead of getting a cell.
						foreach(var item in inventoryItems) {
							if(!inventoryList.Contains(item) && inventoryList.Count > 0) {
								item.transform.localPosition = inventoryList[0].transform.localPosition;
							}
						}

						UpdateBounds(layoutComponent);
					})
					.AddTo(Disposer)
					.AddTo(layoutComponent.Disposer);

				foreach(var item in inventoryItems) {
					var inventoryItem = item;
					var wrappedIndex = inventoryItem.ColumnRow.Value;
					var wrappedPosition = Vector3.zero;

					var animator = inventoryItem.GetComponent<Animator>();
					layoutComponent.Inventory
						.DistinctUntilChanged()
						.Subscribe((preference) => {
							// An item whose FoodType is absent gets HasAdded cleared and is not
							// added, so it is left out of the next layout pass.
							if (!layoutComponent.Inventory.Value.FoodTypes.Contains(inventoryItem.FoodType))
							{
								if (animator != null)
								{
									if(animator.HasParameter(AnimatorParameters.HasAdded))
									{
										animator.SetBool(AnimatorParameters.HasAdded, false);
									}
								}
								return;
							}

							if (layoutComponent.Inventory.Value.FoodTypes.Contains(inventoryItem.FoodType))
							{
								if (animator != null)
								{
									if (animator.HasParameter(AnimatorParameters.HasAdded))
									{
										animator.SetBool(AnimatorParameters.HasAdded, true);
									}
								}
								inventoryList.Add(inventoryItem);
							}
						})
						.AddTo(inventoryItem.Disposer)
						.AddTo(Disposer)
						.AddTo(layoutComponent.Disposer);

					// A nonzero layout ColumnRow acts as a shift that is added to every item's
					// cell. The wrap subscription below then moves each item to its new position.
					layoutComponent.ColumnRow
						.Where(cr => cr != Vector3.zero)
						.Subscribe(cr => {
							inventoryItem.ColumnRow.Value += cr;
							layoutComponent.transform.localPosition = layoutComponent.OriginalPosition;
						})
						.AddTo(inventoryItem.Disposer)
						.AddTo(Disposer)
						.AddTo(layoutComponent.Disposer);
					
					// Writing ColumnRow inside this handler raises it again, so a wrapped cell is
					// positioned by that second call.
					inventoryItem.ColumnRow
						.DistinctUntilChanged()												
						.Where(_ => inventoryItem.gameObject.activeSelf && !layoutComponent.DisableLayoutControl)
						.Subscribe(cr => {						
							// Wrapping uses one hidden cell on each side. With 4 columns, x
							// reaching 3 becomes -1, and x reaching -2 becomes 2.
							if(layoutComponent.Constraint.Value != Constraint.FixedRowCount) {
								if((int)inventoryItem.ColumnRow.Value.x == layoutComponent.Columns.Value-1) {
									wrappedIndex = inventoryItem.ColumnRow.Value;
									wrappedIndex.x = -1;
									inventoryItem.ColumnRow.Value = wrappedIndex;
								} else if ((int)inventoryItem.ColumnRow.Value.x == -2) {
									wrappedIndex = inventoryItem.ColumnRow.Value;
									wrappedIndex.x = layoutComponent.Columns.Value-2;
									inventoryItem.ColumnRow.Value = wrappedIndex;
								}
							}
							
							if(layoutComponent.Constraint.Value != Constraint.FixedColumnCount) {					
								if((int)inventoryItem.ColumnRow.Value.y == layoutComponent.Rows.Value-1) {
									wrappedIndex = inventoryItem.ColumnRow.Value;
									wrappedIndex.y = -1;
									inventoryItem.ColumnRow.Value = wrappedIndex;
								} else if ((int)inventoryItem.ColumnRow.Value.y == -2) {
									wrappedIndex = inventoryItem.ColumnRow.Value;
									wrappedIndex.y = layoutComponent.Rows.Value-2;
									inventoryItem.ColumnRow.Value = wrappedIndex;
								}
							}
	
							// This uses the same cell-to-position formula as the main layout pass,
							// so shifted and wrapped items line up with the grid.
							wrappedPosition.x = inventoryItem.ColumnRow.Value.x * layoutComponent.Spacing.Value.x + layoutComponent.Offset.Value.x;
							wrappedPosition.y = inventoryItem.ColumnRow.Value.y * layoutComponent.Spacing.Value.y + layoutComponent.Offset.Value.y;							
							wrappedPosition.z = layoutComponent.Offset.Value.z;
							inventoryItem.transform.localPosition = wrappedPosition;
						})	
						.AddTo(inventoryItem.Disposer)					
						.AddTo(Disposer)
						.AddTo(layoutComponent.Disposer);
				}
			})
			.AddTo(Disposer);
	}

	void UpdateBounds(InventoryLayoutComponent layout) {
		var positions = new List<Vector3>();
		var halfSpacing = 0.5f * layout.Spacing.Value;
		// Every corner is raised by half the vertical spacing. This shifts the whole box upward by
		// half a cell height.
		var halfHeightOffset = Mathf.Abs(halfSpacing.y) * Vector3.up;

		for (var i = 0; i < layout.transform.childCount; i++) {
			var child = layout.transform.GetChild(i);
			if (child.gameObject.activeSelf == true) {
				// Two opposite corners are added for each active direct child. For a child at
				// (0,0,0) with spacing (2,2,0), the corners are (1,2,0) and (-1,0,0).
				positions.Add(child.position + halfHeightOffset + halfSpacing);
				positions.Add(child.position + halfHeightOffset - halfSpacing);
			}
		}

		// With no active children, the previous ContentBounds is kept unchanged.
		if(positions.Count == 0) {
			return;
		}

		var xPositions = positions.Select(p => p.x).OrderBy(x => x);
		var yPositions = positions.Select(p => p.y).OrderBy(y => y);
		var zPositions = positions.Select(p => p.z).OrderBy(z => z);

		// The ceiling holds the smallest value on each axis and the floor holds the largest. In
		// the example above, the size is (2,2,0) and the world-space center is (0,1,0).
		var ceiling = new Vector3(xPositions.FirstOrDefault(), yPositions.FirstOrDefault(), zPositions.FirstOrDefault());
		var floor = new Vector3(xPositions.LastOrDefault(), yPositions.LastOrDefault(), zPositions.LastOrDefault());

		var size = floor - ceiling;
		// Only the center is converted into the layout's local space. The size keeps its
		// world-space extent.
		var center = layout.transform.InverseTransformPoint(ceiling + 0.5f * size);

		layout.ContentBounds = new Bounds(center, size);
	}
}
