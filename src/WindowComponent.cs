/*
 * Holds a single reactive open flag for a window.
 */
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

public class WindowComponent : ComponentBehaviour
{
    public BoolReactiveProperty IsOpen;
}
