/*
 * Moves a dragged item's child transforms into the blender when the item is released over a drop
 * zone. Once a blender entity and a move-to-blender entity have both been added, the system
 * watches the blender's open flag. It shows the drop zone only while the blender is open, and on
 * each opening it subscribes to every inventory entity's drag streams. Hovering fills a shared
 * targets array with the dragged object's children, and releasing tweens each of them to the input
 * anchor.
 */
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class MoveToBlenderSystem : SystemBehaviour
{

    IGroup MoveToBlenderEntities;
    IGroup BlenderEntities;

    [Inject]
    public InventoryEntities InventoryEntities { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        MoveToBlenderEntities = CreateGroup(typeof(MoveToBlenderComponent));
        BlenderEntities = CreateGroup(typeof(BlenderComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // CombineLatest runs the selector for each new pair once both groups have added an entity;
        // the true result is discarded, and the empty Subscribe only activates the chain.
        BlenderEntities
            .OnAdd()
            .CombineLatest(MoveToBlenderEntities.OnAdd(), (blenderEntity, moveToBlenderEntity) =>
            {
                var blenderComponent = blenderEntity.GetComponent<BlenderComponent>();
                var moveToBlenderComponent = moveToBlenderEntity.GetComponent<MoveToBlenderComponent>();

                // Shared by all drag subscriptions of this pair: the hover handler fills it, and
                // the drop handler uses it and resets it to null.
                Transform[] targets = null;

                blenderComponent.IsOpen
                   .DistinctUntilChanged()
                   .Subscribe(b =>
                   {
                       moveToBlenderComponent.gameObject.SetActive(b);

                       if (b)
                       {
                           // Inventory entities are read at the moment of opening, so entities
                           // added later get no drag subscriptions until the next opening.
                           foreach (var dragComponent in InventoryEntities.Entities.Select(e =>
                               e.GetComponent<DragComponent>()))
                           {
                               // TakeWhile ends this subscription on the first value seen while
                               // the blender is closed. A null hit, or a target with no children,
                               // is filtered out, so targets keeps its last value.
                               dragComponent.HitObject.DistinctUntilChanged()
                                   .TakeWhile(a => blenderComponent.IsOpen.Value)
                                   .Where(hit => dragComponent.Target.Value != null &&
                                       dragComponent.Target.Value.transform.childCount > 0 &&
                                       hit != null)
                                   .Subscribe(hit =>
                                   {
                                       if (hit == moveToBlenderComponent.gameObject)
                                       {
                                           var a = 0;
                                           // Sized to the child count and filled in enumeration
                                           // order; for example, three children fill indices 0, 1
                                           // and 2.
                                           targets = new Transform[dragComponent.Target.Value.transform.childCount];

                                           var enumerator = dragComponent.Target.Value.transform.GetEnumerator();
                                           while (enumerator.MoveNext())
                                           {
                                               var value = enumerator.Current;

                                               targets[a] = value as Transform;
                                               a++;
                                           }
                                       }
                                       else
                                       {
                                           targets = null;
                                       }
                                   }).AddTo(Disposer).AddTo(moveToBlenderComponent.Disposer)
                                   .AddTo(blenderComponent.Disposer).AddTo(dragComponent.Disposer);

                               // The drag target becoming null marks the release. With children
                               // captured, each one is tweened to the input anchor over Duration,
                               // and the array is cleared so a later release does nothing.
                               dragComponent.Target.DistinctUntilChanged()
                                   .TakeWhile(a => blenderComponent.IsOpen.Value)
                                   .Where(go => go == null && targets != null)
                                   .Subscribe(g =>
                                   {
                                       foreach (var target in targets)
                                           target.DOMove(moveToBlenderComponent.InputAnchor.position,
                                                   moveToBlenderComponent.Duration)
                                               .SetEase(Ease.OutQuad);

                                       targets = null;
                                   }).AddTo(Disposer).AddTo(moveToBlenderComponent.Disposer)
                                   .AddTo(blenderComponent.Disposer).AddTo(dragComponent.Disposer);
                           }
                       }
                   }).AddTo(Disposer).AddTo(moveToBlenderComponent.Disposer).AddTo(blenderComponent.Disposer);

                return true;
            }).Subscribe().AddTo(Disposer);
    }
}
