/*
 * Builds a waypoint step that rotates the walker's transform to TargetRotation over Duration
 * seconds, after it confirms that the entity has a view, an Animator and a WalkerComponent.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;

[CreateAssetMenu(menuName = "Waypoint Sequence/Rotation Sequence")]
public class RotationSequence : WaypointSequence
{
    /// <summary>
    /// These are Euler angles in degrees, used as the rotation to reach, not an amount added to the
    /// current rotation.
    /// </summary>
    public Vector3 TargetRotation;
    public float Duration;

	public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
	{
		if (!walkerEntity.HasComponent<ViewComponent>())
		{
			Debug.LogWarning("No view component found for transition " + this.name);
			return null;
		}

		if (!walkerEntity.HasComponent<Animator>())
		{
			Debug.LogWarning("No animator found for transition " + this.name);
			return null;
		}

		if (!walkerEntity.HasComponent<WalkerComponent>())
		{
			Debug.LogWarning("No walker component found for transition " + this.name);
			return null;
		}

		WalkerComponent walker = walkerEntity.GetComponent<WalkerComponent>();
		// The rotation is applied to the WalkerComponent's transform, not to the ViewComponent
		// transform.
		var tween = walker.transform.DORotate(TargetRotation, Duration);

	    return DOTween.Sequence().Append(tween);
	}
}
