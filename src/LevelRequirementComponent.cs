/*
 * Component that stores a single integer RequiredLevel, with no check on its range.
 */
using UnityEngine;
using AlphaECS;
using AlphaECS.Unity;

public class LevelRequirementComponent : AlphaECS.Unity.ComponentBehaviour
{
    public int RequiredLevel;
}
