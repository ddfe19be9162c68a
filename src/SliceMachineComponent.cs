/*
 * Component with no members; only its type is meaningful.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

public class SliceMachineComponent : AlphaECS.Unity.ComponentBehaviour
{
}
