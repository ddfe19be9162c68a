/*
 * Pairs a serializable PastaState reactive property with a pasta component that holds a collider,
 * a sauce reference and a reactive state.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
/// <summary>
/// Pasta state reactive property.
/// </summary>
[System.Serializable]
public class PastaStateReactiveProperty : ReactiveProperty<PastaState>
{
	/// <summary>
	/// The parameterless constructor serves State's initializer; the other sets a start value.
	/// </summary>
	public PastaStateReactiveProperty() {}
	public PastaStateReactiveProperty(PastaState initialValue) : base(initialValue) {}
}

public class PastaComponent : ComponentBehaviour
{
    public BoxCollider Collider;

    public PastaSauceComponent Sauce;

    public PastaStateReactiveProperty State = new PastaStateReactiveProperty();
}
