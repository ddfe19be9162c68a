/*
 * Holds the pasta package object, a target and axis hidden from the inspector, two DOTween
 * tweeners and a reactive current package.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using DG.Tweening;

public class PastaSelectorComponent : ComponentBehaviour
{
    /// <summary>
    /// 意大利面
    /// </summary>
    public GameObject PastaPackage;

    /// <summary>
    /// 当前选中的意大利面
    /// </summary>
    [HideInInspector] public GameObject Target;

    [HideInInspector] public Transform Axis;


    public Tweener PourTweener;
    public Tweener ReplyTweener;

    public ReactiveProperty<PastaPackageComponent> CurrentPackage = new ReactiveProperty<PastaPackageComponent>();
}
