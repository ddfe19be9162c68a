/*
 * Holds puff particle objects and a flag marking the effect wide.
 */
using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

public class DecorationParticleComponent : ComponentBehaviour
{
	public	bool			isWide;
	public	GameObject[]	puffParticles;
}
