/*
 * Holds the state of an eating character: mouth point and position, eat and follow timing, eat
 * ranges, and taste levels. It also holds the food eaten, the selected and caught food, readiness,
 * and current and total affection levels.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;

using UniRx;

using AlphaECS;
using AlphaECS.Unity;

public class EaterComponent : ComponentBehaviour
{
	public	Transform								CurrentDish;
	public	Transform								MouthPoint;
	public	Vector3									MouthPosition;
	public	float									EatTime							= 2f;
	public	float									FollowSpeed						= 20f;
	public	RangedFloat								XEatRange;
	public	RangedFloat								YEatRange;
	/// <summary>
	/// HideInInspector only hides the field; it stays serialized and starts at zero.
	/// </summary>
	[HideInInspector]
	public	FloatReactiveProperty					Mouth							= new FloatReactiveProperty( );
	public	GameObject								BiteParticle;
	public	int										SpicyLevel;
	public	int										PepperLevel;
	public	int										SourLevel;
	public	int										SaltyLevel;

	/// <summary>
	/// Unity can't serialize a list of the IEntity interface, so this list only has content at
	/// runtime.
	/// </summary>
	[HideInInspector]
	public	List<IEntity>							FoodEaten						= new List<IEntity>( );

	public	DishPartReactiveProperty				SelectedFood					= new DishPartReactiveProperty( );
	public	Transform								CaughtFood;
	public	float									MouthTarget;
	public	BoolReactiveProperty					IsReady							= new BoolReactiveProperty( );
	
	/// <summary>
	/// Both affection levels are observable and start at zero.
	/// </summary>
	public	IntReactiveProperty						CurrentAffectionLevel			= new IntReactiveProperty( );
	public	IntReactiveProperty						TotalAffectionLevel				= new IntReactiveProperty( );
}
