/*
 * Exposes a camera's target and state as reactive properties, so observers see each change as it
 * happens.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

using DG.Tweening;

public class CameraComponent : ComponentBehaviour
{
	public	CameraTargetReactiveProperty	CameraTarget	= new CameraTargetReactiveProperty( );
	public	CameraStateReactiveProperty		State			= new CameraStateReactiveProperty( );
}
