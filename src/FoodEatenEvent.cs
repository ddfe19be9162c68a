/*
 * Pairs the character entity with the DishPartComponent it ate; the constructor sets both.
 */
using AlphaECS;
using UnityEngine;

public class FoodEatenEvent
{
    public IEntity Character;
    public DishPartComponent Food;

    public FoodEatenEvent(IEntity character, DishPartComponent food)
    {
        Character = character;
        Food = food;
    }
}
