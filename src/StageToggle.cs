/*
 * Exposes a reactive on/off state through the IsOn property, references a StageToggleGroup, and
 * can walk up the transform hierarchy.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;

public class StageToggle : AlphaECS.Unity.ComponentBehaviour
{
    public bool IsOn
    {
        get { return isOn.Value; }
        set { isOn.Value = value; }
    }
    public StageToggleGroup group;
    public BoolReactiveProperty isOn = new BoolReactiveProperty();

    /// <summary>
    /// Climbs count parents. For example, a count of 2 returns the grandparent and a count of 0
    /// returns this transform; running out of ancestors returns null.
    /// </summary>
    public Transform GetParent(int count = 1)
    {
        Transform parent = transform;
        for (int i = 0; i < count; i++)
        {
            if (parent.parent == null)
            {
                return null;
            }
            parent = parent.parent;
        }
        return parent;
    }
}
