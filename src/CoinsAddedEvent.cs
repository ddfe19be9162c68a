/*
 * Carries an integer coin amount in an auto-property that stays publicly settable after
 * construction.
 */
using AlphaECS;
using UnityEngine;

public class CoinsAddedEvent
{
    public CoinsAddedEvent(int amount)
    {
        Amount = amount;
    }

    public int Amount
    {
        set;
        get;
    }
}
