/*
 * Component storing one player identifier string.
 */
using AlphaECS;
using UnityEngine;
using AlphaECS.Unity;

public class PlayerDataComponent : AlphaECS.Unity.ComponentBehaviour
{
    public string PlayerID;
}
