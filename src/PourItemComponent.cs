/*
 * Holds axis, center, model and point transforms, plus a pour point hidden from the inspector.
 */
using AlphaECS.Unity;
using UnityEngine;

public class PourItemComponent : ComponentBehaviour{
    
    public Transform Axis;
    public Transform Center;
    public Transform Model;
    public Transform Point;
    [HideInInspector] public Transform PourPoint;
}
