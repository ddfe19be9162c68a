/*
 * Holds a walker's observable target, arrival flag and path, its movement and turning tuning, and
 * the DOTween sequences for the whole path and for the current waypoint.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

using DG.Tweening;

public class WalkerComponent : ComponentBehaviour
{
	public	TransformReactiveProperty	Target	= new TransformReactiveProperty( );
	public	BoolReactiveProperty		HasArrived;

	public	float						DirectionAugment	= 1000.0f;
	public	float						DirectionSmooth		= 5.0f;
	public	float						MoveSpeed			= 1.0f;
	public	float						TurnSpeed			= 7.0f;
	public	bool						IsPrecise;
	public	float						MovementSpeed;
	public	float						SpeedDownDistance	= 1.0f;
	public	float						Acceleration		= 60.0f;
	public	float						Deceleration		= 120.0f;
	public	PathComponentReactiveProperty	Path				= new PathComponentReactiveProperty( );
	public	Sequence					PathSequence;
	public	Sequence					CurrentWaypointSequence;
}
