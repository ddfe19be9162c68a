/*
 * On each frame where the left mouse button goes down, the system walks every entity that has a
 * hint component, a Button, an Animator and a view. It turns on the animator's hinting flag for
 * each one whose first view transform is active in the hierarchy and is not the UI's current
 * selection. OnEnable uses the group built in Initialize, so Initialize must run first.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class HintableButtonSystem : SystemBehaviour
{
    private IGroup HintableButtons;
    [Inject]
    private StreamSystem StreamSystem { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        HintableButtons = CreateGroup(typeof(HintableComponent), typeof(Button), typeof(Animator), typeof(ViewComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Observable.EveryUpdate()
        .Where(_ => Input.GetMouseButtonDown(0))
        .Subscribe(_ =>
        {
            HintableButtons.Entities.ForEachRun(e =>
            {
                var view = e.GetComponent<ViewComponent>();

                // Buttons whose object is hidden in the hierarchy are skipped, so their hint state
                // stays as it was.
                if (!view.Transforms[0].gameObject.activeInHierarchy)
                {
                    return;
                }

                var animator = e.GetComponent<Animator>();

                // The flag is only ever set to true here; clearing it is left to other code.
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != view.Transforms[0].gameObject)
                {
                    animator.SetBool(AnimatorParameters.IsHinting, true);
                }
            });
        }).AddTo(Disposer);
    }
}
