/*
 * Wraps a reactive gloss value that the inspector limits to 0–1. The Glossy property reads and
 * writes that value.
 */
using AlphaECS.Unity;
using UnityEngine.Serialization;
using UniRx;

public class GlossyComponent : ComponentBehaviour
{
    [RangeReactiveProperty(0, 1)] public FloatReactiveProperty glossy = new FloatReactiveProperty(); 

    public float Glossy
    {
        get
        {
            return glossy.Value;
        }
        set
        {
            glossy.Value = value;
        }
    }
}
