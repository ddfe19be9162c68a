/*
 * Concrete, serializable reactive property for CameraVFX, so it can be an inspector field.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class CameraVFXReactiveProperty : ReactiveProperty< CameraVFX >
{
	public CameraVFXReactiveProperty ()
	{
	}
	
	public CameraVFXReactiveProperty ( CameraVFX initialValue ) : base( initialValue )
	{
	}
}
