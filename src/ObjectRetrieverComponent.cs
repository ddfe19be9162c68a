/*
 * Pairs an InputAnchorComponent with a Collider field named TriggerArea.
 */
using AlphaECS;
using UnityEngine;
using UnityEngine.Assertions;
using AlphaECS.Unity;

public class ObjectRetrieverComponent : AlphaECS.Unity.ComponentBehaviour
{
    public InputAnchorComponent InputAnchor;
    public Collider TriggerArea;
}
