/*
 * Holds a single MultiSceneSetup reference.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;

public class SceneSetupComponent : AlphaECS.Unity.ComponentBehaviour
{
    public MultiSceneSetup MultiSceneSetup;
}
