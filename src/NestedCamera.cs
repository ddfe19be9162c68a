/*
 * Keeps translation, rotation and zoom as three separate Transform references on one component.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class NestedCamera : AlphaECS.Unity.ComponentBehaviour
{
    public Transform TranslationTransform;
    public Transform RotationTransform;
    public Transform ZoomTransform;
}
