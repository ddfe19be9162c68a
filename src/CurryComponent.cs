/*
 * Curry data: a completion fraction held to 0–1 in the Inspector and a grey default sauce colour.
 */
using AlphaECS.Unity;
using UnityEngine;

public class CurryComponent : ComponentBehaviour
{
    [Range(0, 1)]
    public float CompletePercentage;

    [UnityEngine.Serialization.FormerlySerializedAs("OverlayColor")]
    public Color SauceColor = new Color(0.5f, 0.5f, 0.5f, 1);
}
