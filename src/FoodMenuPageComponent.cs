/*
 * Component for one menu page, holding a Transform field named follow, a Left or Right value from
 * its nested enum, and a flip button.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UnityEngine.UI;

public class FoodMenuPageComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Transform follow;
    public FoodMenuPageDirection direction;

    public Button flipButton;

    public enum FoodMenuPageDirection
    {
        Left,
        Right
    }
}
