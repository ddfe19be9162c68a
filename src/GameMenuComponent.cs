/*
 * Component with no members, so only its type is meaningful.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class GameMenuComponent : AlphaECS.Unity.ComponentBehaviour
{
}
