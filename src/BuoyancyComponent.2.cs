/*
 * Keeps the water transform an entity floats in, as a reactive value disposed along with the
 * component.
 */
using AlphaECS.Unity;
using UniRx;

public class BuoyancyComponent : ComponentBase
{
	public ReactiveProperty<UnityEngine.Transform> Water;
	
	public BuoyancyComponent()
	{
		Water = new ReactiveProperty<UnityEngine.Transform>();
			
		AddDisposable(Water);
	}
}
