/*
 * Holds an anchor Transform and a Duration that defaults to 0.2.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class MoveToTrashCanComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Transform InputAnchor;
    public float Duration = 0.2f;
}
