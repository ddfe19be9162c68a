/*
 * Holds the Next and Serving stage toggles and an Image named InputBlocker.
 */
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine.UI;

public class StagePanelComponent : AlphaECS.Unity.ComponentBehaviour
{
    public StageToggle Next;
    public StageToggle Serving;
    public Image InputBlocker;
}
