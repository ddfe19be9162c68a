/*
 * Carries a character entity in a property with a private setter, so receivers cannot replace it
 * after construction.
 */
using AlphaECS;
using UnityEngine;

public class CharacterExitedRestaurantEvent
{
    public IEntity Character { get; private set; }

    public CharacterExitedRestaurantEvent(IEntity character)
    {
        Character = character;
    }
}
