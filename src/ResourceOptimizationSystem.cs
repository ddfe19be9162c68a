using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;


/// <summary>Clean up unused assets on transitions to reduce overall asset count.</summary>
public class ResourceOptimizationSystem : SystemBehaviour {

    #region Injections

    [Inject]
    StreamSystem StreamSystem;

    [Inject]
    SceneLoadingSystem SceneLoadingSystem;

    #endregion Injections

    #region Dependencies

    IGroup Characters;

    #endregion Dependencies

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory) {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Cap fps
        Application.targetFrameRate = 30;

        // Characters must have all four components to join this group.
        Characters = CreateGroup(typeof(ViewComponent), typeof(CharacterComponent), typeof(WalkerComponent), typeof(Animator));
    }

    public override void OnEnable() {
        base.OnEnable();

        var pool = PoolManager.GetPool(null);

        // Unload unused assets one frame after a scene starts fading in
        SceneLoadingSystem.FadingState.DistinctUntilChanged().Where(state => state == FadeState.FadingIn).ThrottleFirstFrame(60).DelayFrame(1).Subscribe(state => {
            Resources.UnloadUnusedAssets();
        })
        .AddTo(Disposer);
    }
}
