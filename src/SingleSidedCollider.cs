/*
 * Groups a main collider with separate entry and exit trigger colliders.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class SingleSidedCollider : AlphaECS.Unity.ComponentBehaviour
{
    public Collider MainCollider;
    public Collider EntryTrigger;
    public Collider ExitTrigger;
}
