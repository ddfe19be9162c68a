/*
 * Holds an array of RuntimePlatform values named ActivePlatforms.
 */
using AlphaECS.Unity;
using UnityEngine;

public class PlatformDependentComponent : AlphaECS.Unity.ComponentBehaviour
{
    public RuntimePlatform[] ActivePlatforms;
}
