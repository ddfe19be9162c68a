/*
 * Delegate action that, when executed, takes the entity from the animator's EntityBehaviour and
 * publishes a TryCatchFoodEvent for it on a lazily resolved event system.
 */
using System;
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

[CreateAssetMenuAttribute(menuName = "Delegate Action/Try Catch Food")]
public class TryCatchFood : DelegateAction
{
    IEventSystem eventSystem;
    protected IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }

            return eventSystem;
        }
    }

    public override void Execute(StateMachineActionObject smao)
    {
        // Needs an EntityBehaviour on the same GameObject as the state machine's animator.
        var entity = smao.Animator.GetComponent<EntityBehaviour>().Entity;
        EventSystem.Publish(new TryCatchFoodEvent(entity));
    }
}
