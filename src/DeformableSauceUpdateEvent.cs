/*
 * Carries a DeformableSauceComponent reference in a field with no constructor, so the field is
 * null until someone assigns it.
 */
using UnityEngine;

public class DeformableSauceUpdateEvent
{
    public DeformableSauceComponent DeformableSauce;
}
