/*
 * Component with no fields or methods; only its type is meaningful.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class PanelAdaptionComponent : AlphaECS.Unity.ComponentBehaviour
{
}
