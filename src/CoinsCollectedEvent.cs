/*
 * Carries a coin amount together with two float tween timings, a duration and an interval, all set
 * by the constructor and kept as public fields.
 */
using UnityEngine;

public class CoinsCollectedEvent
{
    public int Amount;
    public float TweenDuration;
    public float TweenInterval;

    public CoinsCollectedEvent(int amount, float tweenDuration, float tweenInterval)
    {
        Amount = amount;
        TweenDuration = tweenDuration;
        TweenInterval = tweenInterval;
    }
}
