/*
 * Event payload carrying the ingredient transforms involved in a mush addition.
 */
using UnityEngine;

public class BlenderMushAdded
{
   public Transform[] Ingredients;

   public BlenderMushAdded(params Transform[] ingredients)
   {
      Ingredients = ingredients;
   }
}
