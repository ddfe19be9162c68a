/*
 * Defines a serializable reactive property for WokState, and a wok component holding a collider, a
 * reactive state, and references to curry and rice components.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using AlphaECS;

/// <summary>
/// Wok state reactive property.
/// </summary>
[System.Serializable]
public class WokStateReactiveProperty : ReactiveProperty<WokState>
{
	public WokStateReactiveProperty() {}
	public WokStateReactiveProperty(WokState initialValue) : base(initialValue) {}
}

public class WokComponent : ComponentBehaviour
{
    public BoxCollider Collider;

    public WokStateReactiveProperty State = new WokStateReactiveProperty();

    public CurryComponent Curry;

    public RiceComponent Rice;
}
