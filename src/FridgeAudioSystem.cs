/*
 * Plays fridge audio from camera and inventory streams. It keeps a child instance of
 * FridgeAudioPrefab only while the camera target is the fridge. It publishes a pick sound when a
 * draggable inventory item starts dragging, and a place sound when an inventory's item prefab
 * changes to a non-null value while the fridge is the current station. The local currentStation is
 * set by the camera subscription and read by the inventory filter, so place sounds depend on the
 * last camera target seen.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using Zenject;
using DG.Tweening;
using UniRx;

public class FridgeAudioSystem : SystemBehaviour
{
    [Inject]
    private StreamSystem StreamSystem { get; set; }

    private IGroup FridgeItems;
    private IGroup InventoryComponents;

    [SerializeField]
    private GameObject FridgeAudioPrefab;

    private GameObject FridgeAudioInstance;

    /// <summary>
    /// The groups must exist before OnEnable subscribes to their OnAdd streams.
    /// </summary>
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        FridgeItems = CreateGroup(typeof(InventoryItemComponent), typeof(DragComponent));
        InventoryComponents = CreateGroup(typeof(InventoryComponent));
    }

    public override void OnEnable()
    {
        // Captured by the lambdas below; it starts at None, so no place sound plays until a camera
        // target of Fridge has arrived.
        var currentStation = CameraTargetTag.None;
        StreamSystem.CameraTargetStream.Subscribe(ct =>
        {
            currentStation = ct.Type;
            if (ct.Type == CameraTargetTag.Fridge)
            {
                // The guard stops a repeated Fridge emission from stacking a second audio
                // instance.
                if (FridgeAudioInstance == null)
                {
                    FridgeAudioInstance = Instantiate(FridgeAudioPrefab, transform);
                }
            } else 
            {
                if (FridgeAudioInstance != null)
                {
                    Destroy(FridgeAudioInstance);
                    // Cleared so the next Fridge target instantiates a fresh instance.
                    FridgeAudioInstance = null;
                }
            }
        })
        .AddTo(Disposer);

        FridgeItems.OnAdd().Subscribe(fridgeItem =>
        {
            var itemComponent = fridgeItem.GetComponent<InventoryItemComponent>();
            var dragComponent = fridgeItem.GetComponent<DragComponent>();
            // DistinctUntilChanged passes only transitions, so true followed by true gives one
            // pick sound, and false values are ignored.
            dragComponent.Dragging.DistinctUntilChanged().Subscribe(d =>
            {
                if (d == true)
                {
                    EventSystem.Publish(new AudioEvent()
                    {
                        EventName = "fridge/ingredients/pick",
                        Options = new AudioOptions()
                        {
                            PlayType = PlayType.Play
                        },
                    });
                    
                }
            })
            .AddTo(Disposer)
            .AddTo(itemComponent.Disposer);
        })
        .AddTo(Disposer);

        InventoryComponents.OnAdd().Subscribe(inventoryEntity =>
        {
            var inventory = inventoryEntity.GetComponent<InventoryComponent>();
            // The filter drops null prefabs and changes made while another station is active;
            // DistinctUntilChanged keeps re-setting the same prefab from sounding twice. The
            // subscription ends when either this system's Disposer or the inventory's own disposer
            // is disposed.
            inventory.ItemPrefab.DistinctUntilChanged()
                .Where(ip => ip != null && currentStation == CameraTargetTag.Fridge)
                .Subscribe(_ =>
                {
                    EventSystem.Publish(new AudioEvent()
                    {
                        EventName = "fridge/ingredients/place",
                        Options = new AudioOptions()
                        {
                            PlayType = PlayType.Play
                        },
                    });
                })
                .AddTo(Disposer)
                .AddTo(inventory.Disposer);
        })
        .AddTo(Disposer);
    }
}
