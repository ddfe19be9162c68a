/*
 * Concrete, serializable reactive property holding a DecorationObjectComponent reference, so
 * subscribers hear when the referenced object changes.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class DecorationObjectReactiveProperty : ReactiveProperty< DecorationObjectComponent >
{
	public DecorationObjectReactiveProperty ()
	{
	}
	
	public DecorationObjectReactiveProperty ( DecorationObjectComponent initialValue ) : base( initialValue )
	{
	}
}
