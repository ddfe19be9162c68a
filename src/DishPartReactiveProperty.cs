/*
 * Concrete, serializable reactive property holding a DishPartComponent, usable as an inspector
 * field.
 */
using UnityEngine;

using UnityEngine.Events;

using UniRx;

[System.Serializable]
public class DishPartReactiveProperty : ReactiveProperty< DishPartComponent >
{
	public DishPartReactiveProperty ()
	{
	}
	
	public DishPartReactiveProperty ( DishPartComponent initialValue ) : base( initialValue )
	{
	}
}
