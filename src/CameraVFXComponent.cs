/*
 * Holds the mask image and timings for camera shake and fade, with the requested effect exposed as
 * a reactive property.
 */
using UnityEngine;
using UnityEngine.UI;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;


public class CameraVFXComponent : ComponentBehaviour
{
	public	Image						CameraMask;
	public	float						ShakeDuration	= 0.2f;
	public	float						ShakeStrength	= 1f;
	public	float						FadeDuration	= 0.5f;
	public	CameraVFXReactiveProperty	VFX				= new CameraVFXReactiveProperty( );
}
