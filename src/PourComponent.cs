/*
 * Declares a serializable reactive PourState property and a pour component. The component holds
 * the item prefab, a hidden item and pour point, a reactive target, raycast data, tilt, timing,
 * swing range and state.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using System;

[Serializable]
public class PourStateReactiveProperty : ReactiveProperty<PourState>
{
    public PourStateReactiveProperty()
    {
    }
    public PourStateReactiveProperty(PourState initialValue)
        : base(initialValue)
    {
    }
}
public class PourComponent : ComponentBehaviour
{
    public GameObject ItemPrefab;

    [HideInInspector] public PourItemComponent PourItem;
    [HideInInspector] public Transform PourPoint;

    public GameObjectReactiveProperty Target = new GameObjectReactiveProperty();
    // 射线检测长度
    public RaycastHit HitInfo;
    public float MaxDistance = 10;

    // 倾倒角度

    public Vector3 Rotate = new Vector3(-165, 0, 0);
    // how many pores per second
    // 一秒几粒
    public float Interval = 1f;
    public float Duration = 0.2f;


    /// <summary>
    /// Swing defaults to -30 to 0, inside the inspector limits of -90 to 0.
    /// </summary>
    [MinMaxRange(-90, 0)]
    public RangedFloat Swing = new RangedFloat(-30, 0);

    public PourStateReactiveProperty State = new PourStateReactiveProperty();
}
