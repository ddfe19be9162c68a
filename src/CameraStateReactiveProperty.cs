/*
 * Concrete, serializable UniRx reactive property for CameraState, usable as an inspector field
 * where the generic type is not.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class CameraStateReactiveProperty : ReactiveProperty< CameraState >
{
	public CameraStateReactiveProperty ()
	{
	}
	
	public CameraStateReactiveProperty ( CameraState initialValue ) : base( initialValue )
	{
	}
}
