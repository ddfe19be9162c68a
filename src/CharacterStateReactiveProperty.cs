/*
 * Concrete, serializable reactive property for CharacterState, so Unity can show and store it.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class CharacterStateReactiveProperty : ReactiveProperty< CharacterState >
{
	public CharacterStateReactiveProperty ()
	{
	}
	
	public CharacterStateReactiveProperty ( CharacterState initialValue ) : base( initialValue )
	{
	}
}
