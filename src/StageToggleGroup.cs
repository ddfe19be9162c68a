/*
 * Holds a reactive collection of StageToggle members, which starts empty.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class StageToggleGroup : AlphaECS.Unity.ComponentBehaviour
{
    public ReactiveCollection<StageToggle> collection = new ReactiveCollection<StageToggle>();
}
