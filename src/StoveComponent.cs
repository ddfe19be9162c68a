using AlphaECS.Unity;
using UniRx;
using UnityEngine;

/// <summary>
/// 炉子的组件
/// </summary>
public class StoveComponent : ComponentBehaviour
{
    /// <summary>
    /// 炉子的锚点,锅具需要放在这里
    /// </summary>
    public MovableTargetComponent CookerAnchor;

    /// <summary>
    /// The knob turns by TuningAngle; heat is capped at maxHeat.
    /// </summary>
    public ParticleSystem Fire;
    public Transform Button;
    public Transform Light;
    public Material[] LightMaterials;
    /// <summary>
    /// Pots farther from the burner than stoveHeatDistance of 0.5 get no heat.
    /// </summary>
    public float TuningAngle;
    public float maxHeat;
    /// <summary>
    /// 炉子当先的发热量
    /// </summary>
    public FloatReactiveProperty stoveHeat;
    /// <summary>
    /// 锅体和发热间距离
    /// </summary>
    public float stoveHeatDistance = 0.5F;
}
