/*
 * Defines a serializable reactive property for PizzaState and a pizza component that links its
 * state to dough, sauce and roller components.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// Pizza state reactive property.
/// </summary>
[System.Serializable]
public class PizzaStateReactiveProperty : ReactiveProperty<PizzaState>
{
	public PizzaStateReactiveProperty() {}
	public PizzaStateReactiveProperty(PizzaState initialValue) : base(initialValue) {}
}

public class PizzaComponent : ComponentBehaviour
{
	public PizzaStateReactiveProperty State;

    public DoughComponent PizzaDough;

    public PizzaSauceComponent PizzaSauce;

    public PizzaRollerComponent PizzaRoller;
}
