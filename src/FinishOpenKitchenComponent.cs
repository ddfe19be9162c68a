/*
 * Component with no members; only its type can carry meaning.
 */
using AlphaECS;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;

public class FinishOpenKitchenComponent : AlphaECS.Unity.ComponentBehaviour
{
}
