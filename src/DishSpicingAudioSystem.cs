/*
 * Warns by sound when any of a dish's four flavour levels rises above 8. Only one warning plays at
 * a time across all dishes and flavours, and a random pause follows before another may start. The
 * coroutine alone sets and clears the shared isAlerting flag, and the level filters read it to
 * drop crossings during an alert.
 */
using System.Collections;
using UnityEngine;
using UniRx;
using AlphaECS;
using AlphaECS.Unity;
using Zenject;

public class DishSpicingAudioSystem : SystemBehaviour
{
    IGroup Dishes;
    /// <summary>
    /// Shared by every dish and every flavour. While it is true, new crossings above 8 are dropped,
    /// not queued.
    /// </summary>
    private bool isAlerting = false;

    private const string EventPrefix = "warnings/";
    private const string SpicyClip = "Spicy";
    private const string PepperClip = "Pepper";
    private const string SourClip = "Sour";
    private const string SaltyClip = "Salty";

    [SerializeField] RangedFloat WarningInterval;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory); 
        Dishes = CreateGroup(typeof(DishComponent));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Dishes.OnAdd().Subscribe(entity =>
        {
            var component = entity.GetComponent<DishComponent>();

            // With DistinctUntilChanged, a level that crosses 8 during an alert is lost until its
            // value changes again. For example, a level that arrives at 9 while alerting and then
            // stays at 9 never warns.
            component.SpicyLevel
            .DistinctUntilChanged()
            .Where(value => value > 8 && !isAlerting)
            .Subscribe(value =>
            {
                StartCoroutine(OnOverspiced(SpicyClip));

            }).AddTo(Disposer)
            .AddTo(component.Disposer);

            component.PepperLevel
            .DistinctUntilChanged()
            .Where(value => value > 8 && !isAlerting)
            .Subscribe(value =>
            {
                StartCoroutine(OnOverspiced(PepperClip));

            }).AddTo(Disposer)
            .AddTo(component.Disposer);

            component.SourLevel
            .DistinctUntilChanged()
            .Where(value => value > 8 && !isAlerting)
            .Subscribe(value =>
            {
                StartCoroutine(OnOverspiced(SourClip));

            }).AddTo(Disposer)
            .AddTo(component.Disposer);

            component.SaltyLevel
            .DistinctUntilChanged()
            .Where(value => value > 8 && !isAlerting)
            .Subscribe(value =>
            {
                StartCoroutine(OnOverspiced(SaltyClip));

            }).AddTo(Disposer)
            .AddTo(component.Disposer);            

        }).AddTo(Disposer);
    }

    IEnumerator OnOverspiced(string targetClip)
    {
        if (!isAlerting)
        {
            isAlerting = true;

            {
            	// The event name joins the prefix and the clip, for example "warnings/" plus
            	// "Spicy" gives "warnings/Spicy".
            	EventSystem.Publish(new AudioEvent { EventName = EventPrefix + targetClip, Options = new AudioOptions { PlayType = PlayType.Play } });
            }

            // Drawn between WarningInterval's bounds; bounds of 2 and 4 give a pause of some value
            // from 2 to 4 seconds before the flag clears.
            var timer = Random.Range(WarningInterval.MinValue, WarningInterval.MaxValue);

            yield return new WaitForSeconds(timer);
            isAlerting = false;
        }
        yield return null;
    }
}
