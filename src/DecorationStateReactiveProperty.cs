/*
 * Concrete, serializable reactive property for DecorationState, so subscribers hear each state
 * change.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class DecorationStateReactiveProperty : ReactiveProperty< DecorationState >
{
	public DecorationStateReactiveProperty ()
	{
	}
	
	public DecorationStateReactiveProperty ( DecorationState initialValue ) : base( initialValue )
	{
	}
}
