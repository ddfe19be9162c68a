/*
 * Holds drag settings, a layer filter, a trigger collider and an optional interactable for the
 * area effector system.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

public class AreaEffectorComponent : ComponentBehaviour
{
	public	float						Drag;
	public	float						AngularDrag;
	public	LayerMask					Layers;
	public	Collider					TriggerArea;
	public	InteractableComponent		InteractableArea;
}
