/*
 * Carries the DishComponent passed to its constructor in a public field.
 */
using UnityEngine;

public class FinishedEatingDishEvent
{
    public DishComponent Dish;

    public FinishedEatingDishEvent(DishComponent dish)
    {
        Dish = dish;
    }
}
