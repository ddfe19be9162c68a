/*
 * Concrete, serializable reactive property for CharacterID, so Unity can show and store it.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class CharacterIDReactiveProperty : ReactiveProperty< CharacterID >
{
	public CharacterIDReactiveProperty ()
	{
	}
	
	public CharacterIDReactiveProperty ( CharacterID initialValue ) : base( initialValue )
	{
	}
}
