/*
 * Keeps each mush entity's overlay color equal to its blender color. The overlay is set whenever
 * the blender color changes. It is set again from the current blender color when an undo event
 * targets an entity holding this same color component.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

public class MushColorSystem : SystemBehaviour
{
    IGroup MushColorEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        MushColorEntities = CreateGroup(typeof(ColorComponent), typeof(FoodTypeCollection));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        MushColorEntities.OnAdd().Subscribe(entity =>
        {
            var color = entity.GetComponent<ColorComponent>();
            var foodType = entity.GetComponent<FoodTypeCollection>();

            // The subscription ends when either the system or the food type collection is
            // disposed.
            color.BlenderColor.DistinctUntilChanged() //Blender done
                .Merge(
                    EventSystem.OnEvent<UndoPizzaIngredient>()
                        .Where(x => x.Entity.HasComponent<ColorComponent>() && x.Entity.GetComponent<ColorComponent>() == color)
                        .Select(_ =>
                        {
                            return color.BlenderColor.Value;
                        })
                )
                .Subscribe(color1 => { color.OverlayColor.Value = color1; })
                .AddTo(Disposer).AddTo(foodType.Disposer);
        }).AddTo(Disposer);
    }
}
