/*
 * Carries a DecorationObjectComponent target, set through the constructor, in a public field.
 */
using UnityEngine;

public class DismissDecorationEvent
{
    public DecorationObjectComponent Target;

    public DismissDecorationEvent(DecorationObjectComponent target)
    {
        Target = target;
    }
}
