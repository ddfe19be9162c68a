/*
 * Component with no members; only its type carries meaning.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;

public class SauceSimulationSpace : AlphaECS.Unity.ComponentBehaviour
{
}
