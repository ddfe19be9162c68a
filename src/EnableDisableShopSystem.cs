/*
 * Shows and hides the in-app purchase store and the starter offer in response to preference
 * events, UI toggles and stream changes. Two EnablerPreferenceChangedEvent subscriptions open the
 * store: under "Start" for an enabling ShopPanel command, and under a shop type's name for an
 * enabling command in the DefaultShop to BBQShop range. A merged trigger stream re-checks the
 * starter offer whenever a toggle, the food menu, a data proxy or the camera changes. Closure
 * locals keep the current and previous camera station and the food menu state for that check. A
 * RecipeOrderedEvent or disabling the system hides the offer.
 */
using AlphaECS;
using AlphaECS.Unity;
using DRATEREX.IAP;
using System;
using System.Linq;
using UniRx;
using Zenject;
public class EnableDisableShopSystem : AlphaECS.Unity.SystemBehaviour
{
	public StageToggle SpongeButton;
	public StageToggle ExitButton;
	public StageToggle DecorationsPanel;
	public DoorComponent Door;
	[Inject]
	private StreamSystem StreamSystem
	{
		get;
		set;
	}
	[Inject]
	private IAPSetupSystem IAPSetupSystem
	{
		get;
		set;
	}
	[Inject]
	private SeatedCustomers SeatedCustomers
	{
		get;
		set;
	}
	public override void OnEnable()
	{
		base.OnEnable();
		// Pairwise emits from the second camera target on, so until then both stations stay None
		// and the offer check, which needs Table, fails.
		CameraTargetTag currentStation = CameraTargetTag.None;
		CameraTargetTag previousStation = currentStation;
		this.StreamSystem.CameraTargetStream.Pairwise<CameraTarget>().Subscribe(delegate(UniRx.Pair<CameraTarget> pair)
		{
			previousStation = pair.Previous.Type;
			currentStation = pair.Current.Type;
		}).AddTo(base.Disposer);
		(from changedPreference in base.EventSystem.OnEvent<EnablerPreferenceChangedEvent>()
		where changedPreference.Preference.Value != null && changedPreference.Preference.Value.Enablables.Any((EnablableCommand e) => e.Type == EnablableType.ShopPanel && e.Command == AnimatorCommands.Enabling)
		select changedPreference).Subscribe(delegate(EnablerPreferenceChangedEvent _)
		{
			// An event that also carries an enabling shop-range command triggers the next
			// subscription as well, so the store is asked to show twice.
			IAP.ShowStoreUI("Start");
		}).AddTo(base.Disposer);
		(from changedPreference in base.EventSystem.OnEvent<EnablerPreferenceChangedEvent>()
		where changedPreference.Preference.Value != null && changedPreference.Preference.Value.Enablables.Any((EnablableCommand e) => e.Type >= EnablableType.DefaultShop && e.Type <= EnablableType.BBQShop && e.Command == AnimatorCommands.Enabling)
		select changedPreference).Subscribe(delegate(EnablerPreferenceChangedEvent evt)
		{
			// The first enabling shop command in the list names the store.
			IAP.ShowStoreUI(EnablableUtilities.AsString(evt.Preference.Value.Enablables.First((EnablableCommand e) => e.Type >= EnablableType.DefaultShop && e.Type <= EnablableType.BBQShop && e.Command == AnimatorCommands.Enabling).Type));
		}).AddTo(base.Disposer);
		// Stays false until FoodMenuStream first emits.
		bool foodMenuIsOpen = false;
		this.StreamSystem.FoodMenuStream.Subscribe(delegate(bool isOpen)
		{
			foodMenuIsOpen = isOpen;
		}).AddTo(base.Disposer);
		// Every trigger maps to true and only its arrival matters; ExitButton changes count only
		// while SpongeButton is off. Each DelayFrame delays everything merged before it, so exit
		// changes arrive five frames late, decorations four, food menu three, data proxy two and
		// throttled camera changes one.
		this.ExitButton.isOn.DistinctUntilChanged<bool>().Where((bool _) => !this.SpongeButton.isOn.Value).Select((bool _) => true).DelayFrame(1, FrameCountType.Update).Merge(new IObservable<bool>[]
		{
			this.DecorationsPanel.isOn.DistinctUntilChanged<bool>().Select((bool _) => true)
		}).DelayFrame(1, FrameCountType.Update).Merge(new IObservable<bool>[]
		{
			this.StreamSystem.FoodMenuStream.Select((bool _) => true)
		}).DelayFrame(1, FrameCountType.Update).Merge(new IObservable<bool>[]
		{
			this.StreamSystem.DataProxyStream.Select((DataProxy _) => true)
		}).DelayFrame(1, FrameCountType.Update).Merge(new IObservable<bool>[]
		{
			this.StreamSystem.CameraStream.Throttle(StaticVariables.TS_0_25).Select((CameraComponent _) => true)
		}).DelayFrame(1, FrameCountType.Update).Subscribe(delegate(bool _)
		{
			// True when every composite data proxy except themebundle_all01 is unlocked; an empty
			// list also gives true, and then the offer is hidden.
			bool flag = (from dp in this.IAPSetupSystem.compositeDataProxies
			where dp.Id != Id.themebundle_all01
			select dp).All((DataProxy dp) => dp.HasUnlocked.Value);
			// The offer needs something still locked, the exit toggle on, sponge, decorations and
			// food menu off, and the camera at Table.
			if (!flag && this.ExitButton.isOn.Value && !this.SpongeButton.isOn.Value && !this.DecorationsPanel.isOn.Value && !foodMenuIsOpen && currentStation == CameraTargetTag.Table)
			{
				// Arriving at Table from Feeding hides the offer if every seated customer has
				// ordered, which also holds with no seated customers; any other previous station
				// shows it.
				if (previousStation != CameraTargetTag.Feeding || !this.SeatedCustomers.Entities.All((AlphaECS.IEntity e) => e.GetComponent<CustomerComponent>().OrderedRecipe != RecipeType.None))
				{
					IAP.ShowStarterUI();
				}
				else
				{
					IAP.HideStarterUI();
				}
			}
			else
			{
				IAP.HideStarterUI();
			}
		}).AddTo(base.Disposer);
		(from _ in base.EventSystem.OnEvent<RecipeOrderedEvent>()
		select _).Subscribe(delegate(RecipeOrderedEvent _)
		{
			IAP.HideStarterUI();
		}).AddTo(base.Disposer);
	}
	public override void OnDisable()
	{
		base.OnDisable();
		// Hides the offer so it does not stay visible once this system stops reacting.
		IAP.HideStarterUI();
	}
}
