/*
 * Animates the baking of each pizza. For each pizza that appears, it polls every frame until both
 * dough and sauce are assigned, then watches ovens added to the oven group. When an oven's stage
 * toggle switches on while the pizza is in GoIntoOven, a bake starts with four parts, each running
 * 9.5 seconds. Cheese animators melt after random delays, dough vertex colours tween from white to
 * red, dough bone weights and a blend shape tween, and sauce vertex colours are scaled toward a
 * baked factor. Each subscription is added to the system's and pizza's disposers, and several also
 * to the toggle's, so disposing any of these ends it.
 */
using System;
using UniRx;
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using DG.Tweening;
using DG.Tweening.Core;

public class PizzaBakingSystem : SystemBehaviour
{
    /// <summary>
    /// Pizzas and ovens are tracked in separate groups, and an oven is only matched when it has
    /// both an OvenComponent and a StageToggle.
    /// </summary>
    private IGroup PizzaEntities;
    private IGroup OvenEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager,
        GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        // OnEnable subscribes to these groups, so it depends on Initialize having run first.
        OvenEntities = CreateGroup(typeof(OvenComponent), typeof(StageToggle));
        PizzaEntities = CreateGroup(typeof(PizzaComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        PizzaEntities.OnAdd()
            .Subscribe(pizzaEntity =>
            {
                var pizzaComponent = pizzaEntity.GetComponent<PizzaComponent>();

                // SkipWhile holds back every frame until dough and sauce are both set, and First
                // then completes the stream, so the setup below runs once per pizza.
                Observable.EveryUpdate()
                    .SkipWhile(a => pizzaComponent.PizzaDough == null || pizzaComponent.PizzaSauce == null)
                    .First()
                    .Subscribe(useless =>
                    {
                        var mesh = pizzaComponent.PizzaSauce.GetComponent<MeshFilter>().mesh;

                        // Each oven reported here gets its own subscription to its toggle, tied to
                        // this one pizza.
                        OvenEntities.OnAdd()
                            .Subscribe(ovenEntity =>
                            {
                                var toggle = ovenEntity.GetComponent<StageToggle>();
                                // This disposer holds only the melt timers, so a cancelled bake
                                // can drop pending melts without touching the other subscriptions.
                                var disposer = new CompositeDisposable();

                                // DistinctUntilChanged ignores repeated values, so a bake starts
                                // only when the value changes to true and the pizza is waiting in
                                // GoIntoOven.
                                toggle.isOn
                                    .DistinctUntilChanged()
                                    .Where(b => b && pizzaComponent.State.Value == PizzaState.GoIntoOven)
                                    .Subscribe(unused =>
                                    {
                                        var cheeseAnimators = pizzaComponent.PizzaSauce
                                            .GetComponentsInChildren<Animator>();
                                        var skinnedRenderer = pizzaComponent.PizzaDough.GetComponent<SkinnedMeshRenderer>();

                                        foreach (var animator in cheeseAnimators)
                                        {
                                            // Each animator gets its own delay between 2 and 5
                                            // seconds. TakeWhile checks toggle.IsOn when the timer
                                            // fires, so the melt is dropped if the toggle is off
                                            // by then.
                                            float gooTimeout = UnityEngine.Random.Range(2f, 5f);
                                            Observable.Timer(TimeSpan.FromSeconds(gooTimeout))
                                                .TakeWhile(_ => toggle.IsOn)
                                                .Subscribe(
                                                    _ => { animator.SetBool(AnimatorParameters.Melt, true); })
                                                .AddTo(disposer)
                                                .AddTo(Disposer)
                                                .AddTo(pizzaComponent.Disposer)
                                                .AddTo(toggle.Disposer);
                                        }

                                        // This stays null when the dough has no
                                        // SkinnedMeshRenderer, and then no dough colour tween
                                        // runs.
                                        Tweener doughColorTweener = null;

                                        if (skinnedRenderer != null)
                                        {
                                            // Holds one colour per vertex and is reused on every
                                            // tween step. Every vertex gets the same colour,
                                            // written to the shared mesh.
                                            var doughColors = new Color[skinnedRenderer.sharedMesh.vertexCount];
                                            // The getter always returns white, so the tween starts
                                            // from white whatever colours the mesh had before.
                                            doughColorTweener = DOTween.To(() => Color.white,
                                                delegate(Color setter)
                                                {
                                                    for (var i = 0; i < doughColors.Length; ++i)
                                                    {
                                                        doughColors[i] = setter;
                                                    }
                                                    
                                                    skinnedRenderer.sharedMesh.colors = doughColors;
                                                },
                                                Color.red, 9.5f);
                                        }

                                        // The tween takes x from 0 to 100. Each bone weight
                                        // becomes 100 - x and blend shape 4 gets x, so at x = 25
                                        // the bones get 75 and the blend shape 25; at the end the
                                        // bones are 0 and the blend shape is 100.
                                        float weight = 0;
                                        var modelTweener = DOTween.To(() => weight,
                                            delegate(float x)
                                            {
                                                pizzaComponent.PizzaDough.UpBoneWeight.Value = 100 - x;
                                                pizzaComponent.PizzaDough.DownBoneWeight.Value = 100 - x;
                                                pizzaComponent.PizzaDough.LeftBoneWeight.Value = 100 - x;
                                                pizzaComponent.PizzaDough.RightBoneWeight.Value = 100 - x;

                                                if (skinnedRenderer != null)
                                                {
                                                    skinnedRenderer.SetBlendShapeWeight(4, x);
                                                }
                                            },
                                            100, 9.5f);

                                        // These are the sauce colours at the moment the bake
                                        // starts. Each step multiplies this snapshot rather than
                                        // the current mesh colours, so the factor never compounds.
                                        // A step value of 0.8 turns (1, 1, 1, 1) into (0.8, 0.8,
                                        // 0.8, 0.8), because multiplying a Color by a float scales
                                        // all four channels, alpha included.
                                        var sauceColors = mesh.colors;
                                        var colorTweener = DOTween.To(() => 1,
                                            delegate(float setter)
                                            {
                                                var resultColor = new Color[sauceColors.Length];
                                                for (var i = 0; i < sauceColors.Length; ++i)
                                                {
                                                    resultColor[i] = setter * sauceColors[i];
                                                }

                                                mesh.colors = resultColor;
                                            },
                                            pizzaComponent.PizzaSauce.BakedColorChangeValue, 9.5f);

                                        // Any state change to a value below Done ends this bake
                                        // (the current state, GoIntoOven, is skipped): pending
                                        // melts are dropped, cheese is un-melted and the tweens
                                        // are stopped where they are.
                                        pizzaComponent.State
                                            .DistinctUntilChanged()
                                            .Skip(1)
                                            .TakeWhile(a => colorTweener != null && modelTweener != null)
                                            .Where(state => state < PizzaState.Done)
                                            .Subscribe(a =>
                                            {
                                                // Clear disposes the pending melt timers but leaves
                                                // the disposer usable for a later bake on the same
                                                // oven. Setting the tweens to null at the end makes
                                                // the TakeWhile above complete this subscription on
                                                // the next state change, so it cancels one bake at
                                                // most once.
                                                disposer.Clear();
                                                foreach (var animator in cheeseAnimators)
                                                {
                                                    animator.SetBool(AnimatorParameters.Melt, false);
                                                }

                                                // Kill(false) stops each tween without jumping to
                                                // its end value, so bones, blend shape and colours
                                                // stay where they were.
                                                modelTweener.Kill(false);
                                                colorTweener.Kill(false);
                                                doughColorTweener.Kill(false);
                                                modelTweener = null;
                                                colorTweener = null;
                                                doughColorTweener = null;
                                            })
                                            .AddTo(Disposer)
                                            .AddTo(pizzaComponent.Disposer);
                                    })
                                    .AddTo(Disposer)
                                    .AddTo(pizzaComponent.Disposer)
                                    .AddTo(toggle.Disposer);
                            })
                            .AddTo(Disposer)
                            .AddTo(pizzaComponent.Disposer);
                    })
                    .AddTo(Disposer)
                    .AddTo(pizzaComponent.Disposer);
            })
            .AddTo(Disposer);
    }
}
