/*
 * Wraps AnimationAnchor in a concrete, serializable UniRx reactive property, so subscribers are
 * told when the current anchor changes.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class AnimationAnchorReactiveProperty : ReactiveProperty< AnimationAnchor >
{
	public AnimationAnchorReactiveProperty ()
	{
	}
	
	public AnimationAnchorReactiveProperty ( AnimationAnchor initialValue ) : base( initialValue )
	{
	}
}
