/*
 * Ties each sauce mush to the dish part it sits under, so that selecting or disabling that part
 * drives the mush's own selection flag. For every mush entity added, dish-part additions are
 * watched while the mush is active and enabled, each handled one frame late. A part whose
 * transform is an ancestor of the mush has its selection mirrored into the mush.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class DragSauceSystem : SystemBehaviour
{
    private IGroup DishPartEntities;
    private IGroup SauceMushEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        this.DishPartEntities = base.CreateGroup(typeof(DishPartComponent));
        this.SauceMushEntities = base.CreateGroup(typeof(SauceMushComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        this.SauceMushEntities.OnAdd().Subscribe(mushEntity =>
        {
            var mushComponent = mushEntity.GetComponent<SauceMushComponent>();

            this.DishPartEntities.OnAdd().Where(_ => mushComponent.isActiveAndEnabled).DelayFrame(1).Subscribe(dishPartEntity =>
            {
                var dishPart = dishPartEntity.GetComponent<DishPartComponent>();
                if (dishPart == null) return;
                // IsChildOf is also true when both transforms are the same one.
                if (mushComponent.transform.IsChildOf(dishPart.transform))
                {
                    dishPart.IsSelected.DistinctUntilChanged().Subscribe(b =>
                        {
                            if (b)
                            {
                                // The position is recorded only as selection starts, before the
                                // flag goes true.
                                mushComponent.EnterPosition = mushComponent.transform.position;
                            }

                            mushComponent.IsSelected.Value = b;
                        })
                        .AddTo(this.Disposer)
                        .AddTo(mushComponent.Disposer)
                        .AddTo(dishPart.Disposer);

                    dishPart.OnDisableAsObservable()
                        .Subscribe(_ => mushComponent.IsSelected.Value = false)
                        .AddTo(this.Disposer)
                        .AddTo(mushComponent.Disposer)
                        .AddTo(dishPart.Disposer);
                }
            }).AddTo(this.Disposer).AddTo(mushComponent.Disposer);
        }).AddTo(this.Disposer);
    }
}
