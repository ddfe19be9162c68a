/*
 * Carries one OutsideFoodComponent, given to the constructor and kept in a public field that any
 * holder can read or replace.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UnityEngine;
using UniRx;
using UnityEngine.Rendering;

public class CutToTheLimit
{
    public OutsideFoodComponent OutsideFoodComponent;

    public CutToTheLimit(OutsideFoodComponent outsideFoodComponent)
    {
        this.OutsideFoodComponent = outsideFoodComponent;

    }
}
