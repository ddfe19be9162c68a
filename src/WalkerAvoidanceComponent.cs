/*
 * Tunes obstacle avoidance with detection distance 1.5 and time limits of 2 for avoiding and 2.5
 * for stopping, plus observable blockers and state flags.
 */
using UnityEngine;

using UniRx;

using AlphaECS;
using AlphaECS.Unity;

using DG.Tweening;

public class WalkerAvoidanceComponent : ComponentBehaviour
{
	public	float					DetectionDistance	= 1.5f;
	public	float					AvoidingTimeLimit	= 2.0f;
	public	float					StoppingTimeLimit	= 2.5f;
	public	TransformReactiveProperty	BlockAgent;
	public	TransformReactiveProperty	BlockObstacle;
	public	BoolReactiveProperty	IsStopping;
	public	BoolReactiveProperty	IsAvoiding;
}
