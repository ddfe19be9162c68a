/*
 * Describes a camera destination: the transform to frame, culling layers, zoom, far clip plane, a
 * tag, and the sequence and options to play. It also holds a list of overrides, each pairing
 * another CameraTarget with its own sequence and options.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

using AlphaECS;
using AlphaECS.Unity;

using SubjectNerd.Utilities;

using DG.Tweening;

public class CameraTarget : ComponentBehaviour
{
	public	Transform						TargetTransform;
	/// <summary>
	/// -1 sets every bit, so all layers are included by default.
	/// </summary>
	public	LayerMask						layerMask		=	-1;
	public	float							Zoom;
	public	float							FarClipPlane	=	10f;
	public	CameraTargetTag					Type;
	/// <summary>
	/// Data serialized under the name CameraSequence still loads into this field.
	/// </summary>
	[FormerlySerializedAs( "CameraSequence" )]
	public	CameraSequence					SequenceDelegate;
	public	SequenceOptions					SequenceOptions;
	[Reorderable]
	public	List< CameraTargetOverride >	Overrides		=	new List< CameraTargetOverride >( );
}

[System.Serializable]
public class CameraTargetOverride
{
	public	CameraTarget					Target;
	public	CameraSequence					Delegate;
	public	SequenceOptions					Options;
}
