/*
 * Swaps each character's animator controller between a main and a fridge variant loaded from
 * Resources as recipes start and finish. A list of parameter values is kept per animator in
 * AnimatorParameterTable. One frame after a recipe starts and fades, the system captures each
 * animator's parameters and loads the fridge controller. One frame after a recipe completes or
 * restarts and fades, it loads the main controller, restores the saved parameters and plays
 * SitIdle. The old controller is unloaded before each swap and when a character leaves the group.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

public class CharacterAnimatorOptimizationSystem : SystemBehaviour
{
	private Group Characters;
	[Inject]
	private StreamSystem StreamSystem { get; set; }
	
	private const string PathPrefix = "RuntimeControllers/";
	private const string MainAnimatorPathSuffix = "MainAnimator";
	private const string FridgeAnimatorPathSuffix = "FridgeAnimator";

    /// <summary>
    /// Keyed by animator; entries are added or overwritten when a character is added and removed
    /// before it leaves the group.
    /// </summary>
    private Dictionary<Animator, List<AnimatorParameter>> AnimatorParameterTable = new Dictionary<Animator, List<AnimatorParameter>>();

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
	{
		base.Initialize(eventSystem, poolManager, groupFactory);

		Characters = CreateGroup(
			typeof(ViewComponent),
			typeof(CharacterComponent),
			typeof(Animator)
		);
	}

	public override void OnEnable()
	{
        base.OnEnable();

        // Cleared on enable and on disable so no animator from an earlier run stays in the table.
        AnimatorParameterTable.Clear();


		Characters.OnAdd()
			.Subscribe(entity =>
			{
				var animator = entity.GetComponent<Animator>();
				var list = new List<AnimatorParameter>();
                animator.MapAnimatorToParameters(list);
                // An animator already in the table gets a fresh parameter list instead of a
                // duplicate-key error.
                if (AnimatorParameterTable.ContainsKey(animator))
                {
                    AnimatorParameterTable[animator] = list;
                } else
                {
                    AnimatorParameterTable.Add(animator, list);
                }

            })
			.AddTo(Disposer);

		Characters.OnPreRemove()
		   .Subscribe(entity =>
		   {
			   var animator = entity.GetComponent<Animator>();

               if (AnimatorParameterTable.ContainsKey(animator))
               {
                   AnimatorParameterTable.Remove(animator);
               }

			   Resources.UnloadAsset(animator.runtimeAnimatorController);
		   })
		   .AddTo(Disposer);

        
		StreamSystem.RecipeStartedAndFaded.Where(e => e != null).DelayFrame(1).Subscribe(_ =>
		{
			foreach (var pair in AnimatorParameterTable)
			{
				var animator = pair.Key;
                var p = pair.Value;
                // Refills the stored list, so the values restored later are the ones captured just
                // before the fridge swap.
                p.Clear();
                animator.MapAnimatorToParameters(p);

                var r = animator.runtimeAnimatorController;
                // The controller is detached before it is unloaded, so the animator no longer
                // points at the asset being unloaded.
                animator.runtimeAnimatorController = null;
                Resources.UnloadAsset(r);
                // For example, an animator named "Cook(Clone)" loads
                // "RuntimeControllers/CookFridgeAnimator".
                var path = PathPrefix + animator.name.Replace("(Clone)", string.Empty) + FridgeAnimatorPathSuffix;
                animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(path);
			}
		})
		.AddTo(Disposer);

        Observable.Merge(
		   StreamSystem.RecipeCompletedAndFaded,
		   StreamSystem.RecipeRestartedAndFaded
	   )
	   .Where(e => e != null)
	   .DelayFrame(1)
	   .Subscribe(_ =>
	   {
		   foreach (var pair in AnimatorParameterTable)
		   {
			   var animator = pair.Key;
               var r = animator.runtimeAnimatorController;
               animator.runtimeAnimatorController = null;

               Resources.UnloadAsset(r);
               var path = PathPrefix + animator.name.Replace("(Clone)", string.Empty) + MainAnimatorPathSuffix;
               animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(path);

               // Parameters are written after the main controller is assigned, so they are set on
               // the new controller.
               animator.MapParametersToAnimator(AnimatorParameterTable[animator]);
               animator.Play(CharacterStates.SitIdle);
            }
	   })
	   .AddTo(Disposer);
    }
	public override void OnDisable()
	{
        base.OnDisable();
        AnimatorParameterTable.Clear();
    }
}
