/*
 * Component with no fields or methods, so its type is its only content.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class ScreenSpaceTouchArea : AlphaECS.Unity.ComponentBehaviour
{
}
