/*
 * Holds touch-area transforms plus reactive flags: IsSelected starts false and IsInteractable
 * starts true.
 */
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
/// <summary>
/// Interactable component.
/// </summary>
public class InteractableComponent : ComponentBehaviour
{
	public UnityEngine.Transform[] TouchAreas;

    public BoolReactiveProperty IsSelected = new BoolReactiveProperty(false);

    public BoolReactiveProperty IsInteractable = new BoolReactiveProperty(true);
}
