/*
 * Carries one integer amount set by the constructor; nothing here checks its sign or range.
 */
using UnityEngine;

public class CoinsRemovedEvent
{
    public int Amount;

    public CoinsRemovedEvent(int amount)
    {
        Amount = amount;
    }
}
