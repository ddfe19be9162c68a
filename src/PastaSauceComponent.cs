/*
 * Holds a completion fraction, limited to 0–1 in the Inspector, and a grey default sauce colour.
 */
using UnityEngine;
using AlphaECS.Unity;

public class PastaSauceComponent : ComponentBehaviour
{
    [Range(0, 1)]
    public float CompletePercentage;

    [UnityEngine.Serialization.FormerlySerializedAs("OverlayColor")]
    public Color SauceColor = new Color(0.5f, 0.5f, 0.5f, 1);
}
