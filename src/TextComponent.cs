/*
 * Holds a reactive string key named StringKey.
 */
using AlphaECS;
using UnityEngine;
using UniRx;
using AlphaECS.Unity;

public class TextComponent : AlphaECS.Unity.ComponentBehaviour
{
    public StringReactiveProperty StringKey;
}
