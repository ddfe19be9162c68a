/*
 * Holds arrays of steam pan and pot objects and one steam particle system.
 */
using UnityEngine;
using AlphaECS.Unity;

/// <summary>
/// 电磁炉的组件
/// </summary>
public class SteamPanComponent : ComponentBehaviour
{
    public GameObject[] steamPanComponents;
    public GameObject[] potComponents;
    public ParticleSystem steamParticle;
}
