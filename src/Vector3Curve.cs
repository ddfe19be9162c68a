/*
 * Bundles one AnimationCurve per axis, so a single value can be turned into a Vector3.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Curve
{
	public	AnimationCurve	X;
	public	AnimationCurve	Y;
	public	AnimationCurve	Z;
	
	public Vector3Curve ( AnimationCurve x , AnimationCurve y , AnimationCurve z )
	{
		X	= x;
		Y	= y;
		Z	= z;
	}
	
	/// <summary>
	/// Default curves are flat at 1 from time 0 to 1, so every axis evaluates to 1;
	/// X.Evaluate(0.5f), for example, is 1.
	/// </summary>
	public Vector3Curve ( )
	{
		X	= new AnimationCurve( new Keyframe( 0f , 1f ) , new Keyframe( 1f , 1f ) );
		Y	= new AnimationCurve( new Keyframe( 0f , 1f ) , new Keyframe( 1f , 1f ) );
		Z	= new AnimationCurve( new Keyframe( 0f , 1f ) , new Keyframe( 1f , 1f ) );
	}
}
