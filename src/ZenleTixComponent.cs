/*
 * Holds a default animation anchor, the current anchor as a reactive property, and a list of
 * anchors, each pairing a transform with a trigger string.
 */
using System.Collections.Generic;

using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

public class ZenleTixComponent : ComponentBehaviour
{
	public	AnimationAnchor					Default;
	public	AnimationAnchorReactiveProperty	CurrentAnimationAnchor;

	public	List< AnimationAnchor >			AnimationAnchors;
}

[System.Serializable]
public class AnimationAnchor
{
	public	Transform	Anchor;
	public	string		Trigger;
}
