/*
 * Empty component with no fields or logic of its own.
 */
using UnityEngine;
using AlphaECS.Unity;

public class PizzaCheeseComponent : ComponentBehaviour
{
}
