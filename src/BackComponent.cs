/*
 * Component holding a StageToggle, a reactive IsUndoing flag and an Image named InputBlocker, with
 * no logic of its own.
 */
using AlphaECS.Unity;
using AlphaECS;
using UniRx;
using UnityEngine.UI;

public class BackComponent : AlphaECS.Unity.ComponentBehaviour
{
    public StageToggle Toggle;
    public BoolReactiveProperty IsUndoing;
    public Image InputBlocker;
}
