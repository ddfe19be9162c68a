/*
 * Gives buttons a confirming state that resets itself. Each change of IsConfirming is mirrored
 * into the animator, and turning it on starts a five-second timer that turns it off again.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class ConfirmableButtonSystem : SystemBehaviour
{
    IGroup ConfirmableButtons;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        ConfirmableButtons = CreateGroup(typeof(ConfirmableButtonComponent), typeof(UnityEngine.Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ConfirmableButtons.OnAdd().Subscribe(entity =>
        {
            var confirmableButton = entity.GetComponent<ConfirmableButtonComponent>();
            var animator = entity.GetComponent<UnityEngine.Animator>();
            // One timer per button, disposed on every change: true at 0 s, false at 2 s and true
            // at 3 s resets at 8 s, not at 5 s.
            IDisposable timer = null;
            var timeSpan = TimeSpan.FromSeconds(5);

            confirmableButton.IsConfirming
                .DistinctUntilChanged()
                .Subscribe(isConfirming =>
            {
                if (timer != null)
                {
                    timer.Dispose();
                }

                animator.SetBool(AnimatorParameters.IsConfirming, isConfirming);

                if (isConfirming)
                {
                    timer = Observable.Timer(timeSpan).FirstOrDefault()
                    .Subscribe(_ =>
                    {
                        // This write re-enters the handler above, which disposes the finished
                        // timer and sets the animator bool to false.
                        confirmableButton.IsConfirming.Value = false;
                    })
                    .AddTo(Disposer)
                    .AddTo(confirmableButton.Disposer);
                }

            })
            .AddTo(Disposer)
            .AddTo(confirmableButton.Disposer);
        })
        .AddTo(Disposer);
    }
}
