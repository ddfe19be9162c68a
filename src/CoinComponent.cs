/*
 * Holds a coin amount as an observable integer that starts at zero.
 */
using AlphaECS;
using AlphaECS.Unity;

using UnityEngine;

using UniRx;

public class CoinComponent : ComponentBehaviour
{
	public	IntReactiveProperty	Amount	= new IntReactiveProperty( );
}
