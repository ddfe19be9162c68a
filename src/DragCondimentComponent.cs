/*
 * Component holding one GameObject reference named Condiment and nothing else.
 */
using AlphaECS;
using UniRx;
using UnityEngine;
using AlphaECS.Unity;

public class DragCondimentComponent : AlphaECS.Unity.ComponentBehaviour
{
    public GameObject Condiment;
}
