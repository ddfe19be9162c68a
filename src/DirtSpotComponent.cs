/*
 * Declares an empty component with no fields, so its type is its only data.
 */
using UnityEngine;
using AlphaECS.Unity;

public class DirtSpotComponent : ComponentBehaviour{
    
}
