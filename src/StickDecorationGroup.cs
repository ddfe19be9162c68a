/*
 * Groups stick decoration components together with a bottle object.
 */
using UnityEngine;
using AlphaECS.Unity;

public class StickDecorationGroup : ComponentBehaviour
{
    public StickDecorationComponent[] Stick;
    public GameObject Bottle;
}
