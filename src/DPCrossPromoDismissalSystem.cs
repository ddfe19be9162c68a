/*
 * Plays CPController's cross-promotion exit animation every time
 * StreamSystem.UtilitiesAndModulesStream emits, until the system is disabled.
 */
using AlphaECS.Unity;
using DRATEREX.CrossPromotion;
using UniRx;
using Zenject;

public class DPCrossPromoDismissalSystem : SystemBehaviour
{
	[Inject]
	private StreamSystem StreamSystem;

	public override void OnEnable()
	{
		base.OnEnable();

		StreamSystem.UtilitiesAndModulesStream
			.Subscribe(_ => CPController.AnimateCrossPromotionOut())
			.AddTo(Disposer);
	}
}
