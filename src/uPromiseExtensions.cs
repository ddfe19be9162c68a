/*
 * Adds chaining steps to uPromise promises, where each step starts after the previous promise
 * resolves and returns a new promise for the next step. Most steps go through ThenWithDeferred,
 * which creates a Deferred, hands it to a setup action, and returns its promise. The chain then
 * pauses until something resolves that Deferred: a tween completing, a timer, a click, or a
 * reactive value turning true.
 */
using UnityEngine;
using System;
using DG.Tweening;
using uPromise;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public static class  uPromiseExtensions {
    public static Promise ThenImmediately(this Promise promise, Action action) {
        return promise.Then(o => {
            action();
            // Returns a fresh no-op promise, so the chain continues once PromiseFactory runs it.
            return PSequence.ImmediatePromise();
        });
    }

    public static Promise ThenLog(this Promise promise, string message) {
        return promise.Then(o => {
            Debug.Log(message);
            return PSequence.ImmediatePromise();
        });
    }

    public static Promise ThenDOTween(this Promise promise, Func<Tween> tweenSelector) {
        return ThenWithDeferred(promise, def => {
            // The selector runs only when this step is reached, so the tween is created at that
            // moment. Setting OnComplete here replaces any completion callback the selector set.
            tweenSelector()
            .OnComplete(def.Resolve);
        });
    }

    public static Promise ThenDOSequence(this Promise promise, Func<Sequence> sequenceSelector) {
        return ThenWithDeferred(promise, def => {
            sequenceSelector()
            .OnComplete(def.Resolve);
        });
    }

    public static Promise ThenWait(this Promise promise, Func<TimeSpan> timeSelector) {
        return ThenWithDeferred(promise, def => {
            Observable
            .Timer(timeSelector())
            .Subscribe(_ => {
                def.Resolve();
            });
        });
    }

    public static Promise ThenWaitForClick(this Promise promise, Func<Button> buttonSelector) {
        return ThenWithDeferred(promise, def => {
            var button = buttonSelector();
            button
                .OnPointerClickAsObservable()
                .Take(1)
                .Subscribe(_ => {
                    def.Resolve();
                })
                .AddTo(button);
        });
    }

    public static Promise ThenWaitForClick(this Promise promise, EventTrigger trigger) {
        return ThenWithDeferred(promise, def => {
            trigger
                .OnPointerClickAsObservable()
                .Take(1)
                .Subscribe(_ => {
                    def.Resolve();
                })
                .AddTo(trigger);
        });
    }

    public static Promise ThenWaitForClickOrTimer(this Promise promise, EventTrigger trigger, float time) {
        // Resolves on the first click or after time seconds, whichever comes first.
        return ThenWithDeferred(promise, def => {
            trigger
                .OnPointerClickAsObservable()
                .Take(1)
                .Subscribe(_ => {
                    def.Resolve();
                })
                .AddTo(trigger);

            Observable
                .Timer(TimeSpan.FromSeconds(time))
                .Subscribe(_ => {
                    def.Resolve();
                });
        });
    }

    // wait until value to be true
    public static Promise ThenWaitForResult(this Promise promise, BoolReactiveProperty result, ComponentBehaviour disposable) {
        return ThenWithDeferred(promise, def => {
            // A BoolReactiveProperty emits its current value on subscribe, so a value that is
            // already true resolves at once. First ends the subscription after that.
            result
                .DistinctUntilChanged()
                .Where(value => {
                    bool staticValue = true;
                    return value == staticValue;
                })
                .First()
                .Subscribe(_ => {
                    def.Resolve();
                })
                .AddTo(disposable.Disposer);
        });
    }

    public static Promise WaitForEvent(this Promise promise) {
        var deferred = new Deferred();

        return deferred.Promise;
    }

    private static Promise ThenWithDeferred(this Promise promise, System.Action<Deferred> action) {
        // The action runs only after promise resolves, and the returned promise resolves when the
        // action's Deferred does.
        return promise.Then(o => {
            var deferred = new Deferred();
            action(deferred);

            return deferred.Promise;
        });
    }

    static IEventSystem eventSystem;

    private static IEventSystem EventSystem {
       // Resolved from Zenject's project container on first access, then cached.
       get { return eventSystem ?? (eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>()); }
    }
}
