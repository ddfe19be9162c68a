/*
 * Event payload carrying ingredient transforms when blender speed rises above zero.
 */
using UnityEngine;

public class BlenderSpeedChangedAboveZeroEvent
{
   public Transform[] Ingredients;   

   public BlenderSpeedChangedAboveZeroEvent(params Transform[] ingredients)
   {
      Ingredients = ingredients;
   }
}
