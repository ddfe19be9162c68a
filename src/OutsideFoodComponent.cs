/*
 * Holds a prefab and a reactive collection of piece entities that raises notifications when
 * entities are added or removed.
 */
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using AlphaECS;

/// <summary>
/// Outside piece component.
/// </summary>
public class OutsideFoodComponent : ComponentBehaviour
{
    public GameObject Prefab;

    public ReactiveCollection<IEntity> Pieces = new ReactiveCollection<IEntity>();
}
