/*
 * Holds two colours: a grey default SauceColor and an opaque white MushColor.
 */
using AlphaECS.Unity;
using UnityEngine;

public class WokSauceComponent : ComponentBehaviour
{
	[UnityEngine.Serialization.FormerlySerializedAs("OverlayColor")]
	public Color SauceColor = new Color(0.5f, 0.5f, 0.5f, 1);

	public Color MushColor = new Color(1f, 1f, 1f, 1f);
}
