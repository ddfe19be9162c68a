/*
 * Holds a tween type (Rotate or Foldout), a button and a target object.
 */
using UnityEngine;
using UnityEngine.UI;
using AlphaECS.Unity;

public class UITween : ComponentBehaviour
{
    public enum InventoryTweenType
    {
        Rotate,
        Foldout
    }
    public InventoryTweenType type;
    public Button button;
    public GameObject target;
}
