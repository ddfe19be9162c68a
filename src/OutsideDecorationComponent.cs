/*
 * Holds a prefab and a reactive collection of entities that notifies subscribers on add and
 * remove.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using AlphaECS;

public class OutsideDecorationComponent : ComponentBehaviour
{
    public GameObject Prefab;

    [SerializeField]
    public ReactiveCollection<IEntity> OutsidePieces = new ReactiveCollection<IEntity>();
}
