/*
 * Makes the scene named by an entity's ActiveSceneComponent the active Unity scene each time
 * StreamSystem's UtilitiesAndModulesStream emits. Initialize builds the group of such entities,
 * and OnEnable then watches that group for additions.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.SceneManagement;
using Zenject;

public class ActiveSceneSystem : SystemBehaviour
{
    IGroup activeScenes;

    [Inject]
    StreamSystem StreamSystem;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // Must run before OnEnable, which subscribes to this group.
        activeScenes = CreateGroup(typeof(ActiveSceneComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        activeScenes
            .OnAdd()
            .Subscribe((ac) =>
            {
                var activeScene = ac.GetComponent<ActiveSceneComponent>();
                // Added to both disposers, so the stream subscription ends when either the
                // component or the system is disposed.
                StreamSystem.UtilitiesAndModulesStream
                            .Subscribe(_ =>
                            {
                                // The scene is looked up by name at each emission, not once when
                                // the entity is added.
                                SceneManager.SetActiveScene(SceneManager.GetSceneByName(activeScene.ActiveScene));
                            })
                           .AddTo(activeScene.Disposer)
                           .AddTo(Disposer);
            })
            .AddTo(Disposer);

    }
}
