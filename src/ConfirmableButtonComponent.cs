/*
 * Pairs a button's confirm toggle with an observable flag that starts false.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;

public class ConfirmableButtonComponent : ComponentBehaviour
{
	public	StageToggle			ConfirmableToggle;
	public	BoolReactiveProperty	IsConfirming	= new BoolReactiveProperty( );
}
