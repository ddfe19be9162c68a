/*
 * Bundles an Animator and an AnimationEvent into one object, so both can be passed around
 * together; the constructor sets both public fields.
 */
using UnityEngine;

public class AnimationEventProxy
{
    public Animator Animator;
    public AnimationEvent AnimationEvent;

    public AnimationEventProxy(Animator animator, AnimationEvent animationEvent)
    {
        Animator = animator;
        AnimationEvent = animationEvent;
    }
}
