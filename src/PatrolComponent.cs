/*
 * Lists patrol ways, each an array of waypoint transforms, along with the current way, an
 * observable waypoint index, an idle flag and an idle time range.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;
using UniRx.Triggers;

using DG.Tweening;

[System.Serializable]
public class PatrolWay
{
	public	Transform[]		WayPoints;
}

public class PatrolComponent : ComponentBehaviour
{
	public	bool								OffWhilePatrol;
	public	PatrolWay							CurrentWay;
	public	IntReactiveProperty					WayPointIndex;


	public	PatrolWay[]							PatrolWays;
	public	BoolReactiveProperty				IsIdle;
	public	RangedFloat							IdleRange;
}
