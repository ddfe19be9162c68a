/*
 * Holds a reactive open flag behind the IsOpen property, plus the wall objects. Setting IsOpen
 * notifies isOpen subscribers when the value changes.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

/// <summary>
/// 垃圾桶组件
/// </summary>
public class TrashCanComponent : ComponentBehaviour
{
    public bool IsOpen
    {
        get
        {
            return isOpen.Value;
        }

        set
        {
            isOpen.Value = value;
        }
    }

    public BoolReactiveProperty isOpen = new BoolReactiveProperty();


    public GameObject[] Walls;
}
