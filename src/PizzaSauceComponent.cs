using UnityEngine;
using AlphaECS.Unity;
using UniRx;
/// <summary>
/// Pizza sauce component.
/// </summary>
public class PizzaSauceComponent : ComponentBehaviour
{
    /// <summary>
    /// If mush is complete.
    /// </summary>
    [Range(0, 1)]
    public float CompletePercentage;

    /// <summary>
    /// Runtime-only value, hidden from the inspector.
    /// </summary>
    [HideInInspector]
    public float BumpHeight;

	/// <summary>
	/// Point in the 0 to 1 range at which the baked colour change applies.
	/// </summary>
	[Range(0, 1)]
    public float BakedColorChangeValue = 0.75f;
}
