/*
 * Labels an entity with the CameraTargetTag it belongs to.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

public class CameraTagComponent : ComponentBehaviour
{
	public	CameraTargetTag				Tag;
}
