/*
 * Keeps each sauce mush's material color matched to its Color property. When an entity joins the
 * group, the SkinnedMeshRenderer on its Selected object is looked up once. Each distinct Color
 * value is then written to that renderer's material under StaticVariables.Color, until the system
 * or the component disposes.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class SauceMushColorSystem : SystemBehaviour
{
    private IGroup SauceMushEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        SauceMushEntities = CreateGroup(typeof(SauceMushComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        SauceMushEntities.OnAdd().Subscribe(entity => 
        {
            var component = entity.GetComponent<SauceMushComponent>();
            var meshRenderer = component.Selected.GetComponent<SkinnedMeshRenderer>();

            component.Color.DistinctUntilChanged()
            .Subscribe(color => 
            {
                meshRenderer.material.SetColor(StaticVariables.Color, color);
            })
            .AddTo(Disposer)
            .AddTo(component.Disposer);
        })
        .AddTo(Disposer);
    }
}
