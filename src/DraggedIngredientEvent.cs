/*
 * Declares an empty class whose only content is its type.
 */
using UnityEngine;

public class DraggedIngredientEvent
{
}
