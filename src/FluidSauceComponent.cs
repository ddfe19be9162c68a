/*
 * Holds a sauce particle prefab, a sauce colour and a warm-up count of 7.
 */
using UnityEngine;
using AlphaECS.Unity;

public class FluidSauceComponent : ComponentBehaviour
{
	public GameObject SauceParticlePrefab;

	public Color SauceColor;

    public int WarmUpCount = 7;
}
