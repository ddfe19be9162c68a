/*
 * Keeps each inventory slot's icon in step with what the slot holds. For every inventory entity
 * added, it rebuilds the icon under the drag component's icon parent whenever the slot's item
 * prefab changes. It does this one frame after the entity is added and again on that slot's undo
 * event. Many game events recompute the shared Count. Slicing a piece of the held container clears
 * Intact. A one-frame-delayed combination of Count and Intact switches the whole and piece visuals
 * and sets the group number. The icon's Whole and Pieces transforms pass from the rebuild
 * subscription to the display subscription through captured locals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class InventoryUISystem : SystemBehaviour {
    const string IconPath = "UI/Ingredients/";
    const string MushWhole = "Mush_Whole";
    const string Amount = "Amount";
    const string Mush = "Mush";
    const string Empty = "X";

    Dictionary<string, List<GameObject>> Pool = new Dictionary<string, List<GameObject>>();
    CompositeDisposable IconDisposer = new CompositeDisposable();

    [SerializeField] List<GameObject> UIPrefabs = new List<GameObject>();

    [Inject] public InventoryEntities InventoryEntities { get; set; }
    [Inject] StreamSystem StreamSystem { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);
    }

    public override void OnEnable() {
		base.OnEnable();

        // Each subscription below is built per inventory entity and captures that entity's
        // components, so each slot updates only its own icon, number and Count.
        InventoryEntities.OnAdd().Subscribe(entity => {
            DragOutsideComponent dragOutsideComponent = entity.GetComponent<DragOutsideComponent>();
            InventoryComponent inventoryComponent = entity.GetComponent<InventoryComponent>();
            RectTransform numberTarget = inventoryComponent.transform.Find(Amount) as RectTransform;
            Text numberText = numberTarget.GetComponentInChildren<Text>();
            Vector3 defaultNumPos = numberTarget.anchoredPosition3D;

            // Set when an icon is instantiated and read by the display subscription; they stay
            // null until the first non-null prefab arrives, which is why both visibility updates
            // check them.
            Transform wholePiece = null;
            Transform pieces = null;

            // Assigning a new Disposable disposes the previous one, so each undo replaces the
            // prefab subscription instead of stacking a second one.
            SerialDisposable prefabSubscription = new SerialDisposable().AddTo(Disposer);

            // when inventory entity is ready or undo, change icon
            Observable.NextFrame()
                .Select(_ => inventoryComponent)
                .Merge(EventSystem.OnEvent<UndoInventoryEvent>()
                .Where(e => e.inventoryComponent == inventoryComponent)
                .Select(_ => inventoryComponent))
                .Subscribe(_ => {
                    // A fresh DistinctUntilChanged has no previous value, so the first prefab it
                    // receives after an undo rebuilds the icon even if the prefab is the same.
                    prefabSubscription.Disposable = inventoryComponent.ItemPrefab.DistinctUntilChanged().Subscribe(prefab => {
                        // destroy all instantiated icons
                        Transform childTransform;
                        // Detaching first makes childCount drop at once; Destroy only takes effect
                        // at the end of the frame, so without SetParent(null) this loop would
                        // never end.
                        while(dragOutsideComponent.IconParent.childCount > 0) {
                            childTransform = dragOutsideComponent.IconParent.GetChild(0);
                            childTransform.SetParent(null);
                            Destroy(childTransform.gameObject);
                        }
                        dragOutsideComponent.Count.Value = 0;

                        if(prefab == null)
                            return;

                        // The prefab must carry a FoodTypeComponent; its type selects the first UI
                        // prefab with the same type.
                        FoodType foodType = prefab.GetComponent<FoodTypeComponent>().Type;

                        // instantiate corresponding icon
                        inventoryComponent.IconPrefab.Value = this.UIPrefabs.Where(go => go.GetComponent<FoodTypeComponent>().Type == foodType).FirstOrDefault();
                        GameObject icon = GameObject.Instantiate(inventoryComponent.IconPrefab.Value, dragOutsideComponent.IconParent);

						// Looked up directly under the icon root; Find returns null when a child
						// is missing, and the display code then skips that part.
						wholePiece = icon.transform.Find("Whole");
						pieces = icon.transform.Find("Pieces");

                    });
                }).AddTo(Disposer);

            // update icon count
            Observable.Merge(
                EventSystem.OnEvent<AddIngredientFromFridgeToInventory>().Select(_ => false),
                inventoryComponent.ItemPrefab.DistinctUntilChanged().Select(_ => false), // when prefab changes value due to enabling inventory, update
                inventoryComponent.ItemContainer.DistinctUntilChanged().Select(_ => false), // when container changes value, update
                inventoryComponent.SerializedItems.ObserveEveryValueChanged(x => x.Count).Select(_ => false), // when container changes value, update
                EventSystem.OnEvent<AcceptButtonClicked>().Select(_ => false),
                EventSystem.OnEvent<AddToInventoryWhenExitingToOverview>().Select(_ => false),
                EventSystem.OnEvent<CookerUnitChangedEvent>().Select(_ => false),
                EventSystem.OnEvent<OvenToolChangedEvent>().Select(_ => false),
                EventSystem.OnEvent<BBQToolChanged>().Select(_ => false),
                EventSystem.OnEvent<ItemReturnedToInventoryEvent>().Select(_ => false),
                EventSystem.OnEvent<CutToTheLimit>().Select(_ => false),
                EventSystem.OnEvent<UndoInventoryEvent>().Select(_ => false),
                EventSystem.OnEvent<UndoIngredientEvent>().Select(_ => false),
                EventSystem.OnEvent<RecordIngredientAdd>().Select(_ => false),
                EventSystem.OnEvent<AddMushToInventory>().Select(_ => false))
                .Subscribe(force => {
                    // A slot with a prefab always shows at least 1, for example 0 serialized items
                    // with a prefab gives Count 1, while no prefab and 0 items gives 0.
                    if(force)
                        dragOutsideComponent.Count.SetValueAndForceNotify(Mathf.Clamp(inventoryComponent.SerializedItems.Count, inventoryComponent.ItemPrefab.Value == null ? 0 : 1, int.MaxValue));
                    else
                        dragOutsideComponent.Count.Value = Mathf.Clamp(inventoryComponent.SerializedItems.Count, inventoryComponent.ItemPrefab.Value == null ? 0 : 1, int.MaxValue);
                }).AddTo(Disposer, inventoryComponent.Disposer, dragOutsideComponent.Disposer);

            // dissolve '1 -> 0' when one tuna is deleted
            Observable
                .Merge(
                    EventSystem.OnEvent<FixedSliceCompleted>().Select(e => e.Entity),
                    EventSystem.OnEvent<IngredientSliced>().Select(e => e.Entity)
                    )
                .Where(pieceEntity => inventoryComponent.Intact.Value && inventoryComponent.ItemContainer.Value != null && inventoryComponent.ItemContainer.Value.Pieces.Any(e => e == pieceEntity))
                .Subscribe(_ => {
                    // The Where above passes only while Intact is true, so this flips Intact once,
                    // on the first slice of any piece of the held container.
                    inventoryComponent.Intact.Value = false;
                }).AddTo(Disposer, inventoryComponent.Disposer);

            // when number or intact changes its value, update the number on the icon
            dragOutsideComponent.Count.CombineLatest(inventoryComponent.Intact, (count, intact) => count).DelayFrame(1).Subscribe(count => {

                // Intact shows only the whole visual; otherwise the first count children of Pieces
                // are shown, for example count 3 with 5 children activates children 0 to 2.
                if(wholePiece != null) {
                    wholePiece.gameObject.SetActive(inventoryComponent.Intact.Value);
                }

                if(pieces != null) {
                    pieces.gameObject.SetActive(!inventoryComponent.Intact.Value);

                    if(!inventoryComponent.Intact.Value) {
                        for(int i = 0; i < pieces.childCount; i++) {
                            pieces.GetChild(i).gameObject.SetActive(i < count);
                        }
                    }
                }

				// Turns count into the number of filled groups by adding group sizes until count
				// falls short. With GroupsSize [2, 3], count 1 gives 0, count 4 gives 1 (2 fits, 5
				// does not), and count 5 or more gives 2, capped at the list length.
				int displayCount = 0;
                if(count == 0) { }
                else if(dragOutsideComponent.GroupsSize.Count > 0) {
					int i = dragOutsideComponent.GroupsSize[displayCount];
					while(count >= i) {
						displayCount++;
						if(displayCount >= dragOutsideComponent.GroupsSize.Count) {
							displayCount = dragOutsideComponent.GroupsSize.Count;
							break;
						} else {
							i += dragOutsideComponent.GroupsSize[displayCount];
						}
					}
                }

                // if there are items on the inventory, the prefab is not null
                if(count > 0 && displayCount > 0 && !inventoryComponent.Intact.Value) {
                    numberTarget.gameObject.SetActive(true);
                } else {
                    numberTarget.gameObject.SetActive(false);
                }

                numberText.text = displayCount.AsString();

            }).AddTo(Disposer, dragOutsideComponent.Disposer);
        }).AddTo(Disposer);
    }
}
