/*
 * Holds a reactive colour that starts as white.
 */
using AlphaECS;
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

public class VertexColorComponent : AlphaECS.Unity.ComponentBehaviour
{
    public ColorReactiveProperty color = new ColorReactiveProperty(Color.white);
}
