/*
 * Holds a single Delay value and has no behaviour.
 */
using AlphaECS.Unity;

public class ActivitySwitchComponent : ComponentBehaviour
{
    public float Delay;
}
