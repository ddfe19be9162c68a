/*
 * Wraps a set of ingredient transforms supplied when the object is constructed.
 */
using UnityEngine;

public class PizzaInTheOven
{
    public Transform[] Ingredients;

    public PizzaInTheOven(params Transform[] ingredients)
    {
        this.Ingredients = ingredients;
    }
}
