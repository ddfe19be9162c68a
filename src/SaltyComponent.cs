/*
 * Component with a single integer Level and no validation.
 */
using AlphaECS.Unity;
using AlphaECS;
using UnityEngine;
using UniRx;

public class SaltyComponent : AlphaECS.Unity.ComponentBehaviour
{
    public int Level;
}
