/*
 * Holds an input anchor and a move duration that defaults to 0.2.
 */
using UnityEngine;
using AlphaECS.Unity;

public class MoveToBlenderComponent : ComponentBehaviour
{
    // 位置绑定
    public Transform InputAnchor;
    public float Duration = 0.2f;
}
