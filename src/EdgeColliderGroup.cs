/*
 * Holds a reactive collection of edge collider components that make up one group.
 */
using AlphaECS.Unity;
using UnityEngine.Serialization;
using UniRx;

public class EdgeColliderGroup : ComponentBehaviour
{
    public ReactiveCollection<EdgeColliderComponent> collection = new ReactiveCollection<EdgeColliderComponent>();
}
