/*
 * Publishes an AudioEvent targeting the animator. The sound name is EventName, wrapped in the
 * AudioPrefix and AudioSuffix of the animator's AnimationEvents component when it has one.
 */
using System;
using AlphaECS;
using UnityEngine;
using Zenject;

[Serializable]
public class PlayAudio : StateMachineAction
{
    public string EventName;
    public AudioOptions Options;

    private string eventName;
    private AnimationEvents animationEvents;
    /// <summary>
    /// Static and resolved lazily from the Zenject project container, so every PlayAudio shares one
    /// lookup.
    /// </summary>
    private static IEventSystem eventSystem;

    private static IEventSystem EventSystem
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
        animationEvents = smao.Animator.GetComponent<AnimationEvents>();
        if (animationEvents != null)
        {
            // Example: prefix "Hero_", EventName "Jump" and suffix "_L" give "Hero_Jump_L".
            eventName = animationEvents.AudioPrefix + EventName + animationEvents.AudioSuffix;
        }
        else
        {
            eventName = EventName;
        }

        EventSystem.Publish(new AudioEvent
        {
            EventName = eventName,
            Options = Options,
            Target = smao.Animator
        });
    }
}
