/*
 * Holds a list of food types, which starts empty.
 */
using AlphaECS.Unity;
using System.Collections.Generic;

public class FoodTypeCollection : ComponentBehaviour
{
    public List<FoodType> FoodTypes = new List<FoodType>();
}
