/*
 * Holds a CameraTarget, a StageToggle and a UI Image named InputBlocker.
 */
using AlphaECS.Unity;
using UnityEngine;

public class OpenKitchenPanelComponent : ComponentBehaviour
{
    public CameraTarget Target;
    public StageToggle Toggle;

    public UnityEngine.UI.Image InputBlocker;
}
