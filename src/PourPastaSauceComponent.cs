/*
 * Holds two colours: a grey default SauceColor and an opaque black MushColor.
 */
using UnityEngine;
using AlphaECS.Unity;

public class PourPastaSauceComponent : ComponentBehaviour
{
	[UnityEngine.Serialization.FormerlySerializedAs("OverlayColor")]
	public Color SauceColor = new Color(0.5f, 0.5f, 0.5f, 1);

	public Color MushColor = new Color(0, 0, 0, 1);
}
