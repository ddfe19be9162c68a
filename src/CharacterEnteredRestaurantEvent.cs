/*
 * Carries a character entity in a property with a private setter, so only the constructor can
 * assign it.
 */
using AlphaECS;
using UnityEngine;

public class CharacterEnteredRestaurantEvent
{
    public IEntity Character { get; private set; }

    public CharacterEnteredRestaurantEvent(IEntity character)
    {
        Character = character;
    }
}
