/*
 * Carries one character entity in a property that only the constructor sets, because the setter is
 * private.
 */
using AlphaECS;
using UnityEngine;

public class CharacterPreEnteredRestaurantEvent
{
    public IEntity Character { get; private set; }

    public CharacterPreEnteredRestaurantEvent(IEntity character)
    {
        Character = character;
    }
}
