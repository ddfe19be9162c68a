/*
 * Holds an array of Step values named ActiveSteps.
 */
using AlphaECS.Unity;
using AlphaECS;
using UnityEngine;

public class StepActivableComponent : AlphaECS.Unity.ComponentBehaviour
{
    public Step[] ActiveSteps;
}
