/*
 * Holds a character's identity, reactive state, audio object, and the food types it likes and
 * dislikes.
 */
using System.Collections.Generic;

using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

public class CharacterComponent : ComponentBehaviour
{
	public	CharacterStateReactiveProperty 	State;
	public	CharacterID						ID;
	public	GameObject						AudioInstance;
	public	List<FoodType>					FoodLikes						= new List<FoodType>( );
	public	List<FoodType>					FoodDislikes					= new List<FoodType>( );
}
