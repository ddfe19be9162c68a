/*
 * Carries a reactive IsBlocked flag, created anew for each event and starting false, which
 * handlers can set or observe.
 */
using UniRx;
using UnityEngine;

public class FinishedEatingMealEvent
{
    public BoolReactiveProperty IsBlocked = new BoolReactiveProperty();
}
