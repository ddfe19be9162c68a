/*
 * Holds an UnlockableFX reference, a Renderer and a reactive HasSeen flag that starts false.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class UnlockableFXComponent : ComponentBehaviour
{
    public UnlockableFX UnlockableFX;
    public Renderer Renderer;
    public BoolReactiveProperty HasSeen = new BoolReactiveProperty();
}
