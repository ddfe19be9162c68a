using UnityEngine;
using AlphaECS.Unity;
using UniRx;
public class GravityScaleComponent : ComponentBehaviour
{
    /// <summary>
    /// Range from 0 to 1.
    /// </summary>
    /// <value>The level.</value>
    public FloatReactiveProperty Scale = new FloatReactiveProperty();

}
