/*
 * Holds a stick prefab and a ranged dip angle.
 */
using UnityEngine;
using AlphaECS.Unity;


public class StickDecorationComponent : ComponentBehaviour{
    public GameObject StickPrefab;

    public RangedFloat DipAngle;
}
