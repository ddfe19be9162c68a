/*
 * Holds a dish prefab and a reactive customer entity that is hidden from the inspector.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;

public class FoodOrderComponent : AlphaECS.Unity.ComponentBehaviour
{
    public GameObject DishPrefab;

    [HideInInspector]
    public EntityReactiveProperty Customer;
}
