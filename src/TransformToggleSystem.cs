/*
 * Shows or hides a "Container" transform together with its stage toggle. The group admits entities
 * with StageToggle and View components that pass a predicate. Each admitted entity's first view
 * transform is then set active or inactive on every change of isOn.
 */
using AlphaECS;
using UniRx;

public class TransformToggleSystem : AlphaECS.Unity.SystemBehaviour
{
    private Group ContainerToggles;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // The predicate requires the first view transform to be named "Container" and its parent
        // to carry a PlateComponent. It reads Transforms[0] and that transform's parent, so both
        // must exist for the check to run. The result is computed at evaluation time and wrapped
        // in a new ReactiveProperty.
        var leftOverFilter = new System.Func<IEntity, ReactiveProperty<bool>>(entity =>
        {
            var result = new ReactiveProperty<bool>();
            var view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
            result.Value = view.Transforms[0].name == "Container" &&
                           view.Transforms[0].parent.GetComponent<PlateComponent>() != null;
            return result;
        });
        ContainerToggles = GroupFactory
            .WithPredicate(leftOverFilter)
            .Create(typeof(StageToggle), typeof(AlphaECS.Unity.ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        ContainerToggles
            .OnAdd()
            .Subscribe(entity =>
            {
                var toggle = entity.GetComponent<StageToggle>();
                var view = entity.GetComponent<AlphaECS.Unity.ViewComponent>();
                // Repeated isOn values are skipped, so SetActive runs only when the toggle
                // actually flips.
                toggle.isOn.DistinctUntilChanged()
                    .Subscribe(isOn =>
                    {
                        view.Transforms[0].gameObject.SetActive(isOn);
                    })
                    .AddTo(Disposer)
                    .AddTo(toggle.Disposer);
            })
            .AddTo(Disposer);
    }

    /// <summary>
    /// The predicate group was created directly through GroupFactory, so it is disposed here after
    /// the base disposal.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        ContainerToggles.Dispose();
    }
}
