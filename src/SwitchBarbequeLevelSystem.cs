/*
 * Drives a stove's heat lever: once the barbecue panel toggle is available and an entity with
 * barbecue and heater components appears, pointer input on its handle is turned into an intensity
 * from 0 to 3. Clicks step the level, while drags turn the handle freely and snap it to a level on
 * release; each level maps to a handle angle tweened between 45 and -45 degrees. Intensity then
 * sets the open flag, the heat output and the plate animation. Heat transitions publish start and
 * completion events, and closing or emptying the stove tweens the lever back. The angle and drag
 * state for each entity live in locals captured by all these handlers.
 */
using System;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Zenject;

public class SwitchBarbequeLevelSystem : SystemBehaviour
{
    #region Settings
    private const int MinIntensity = 0;
    private const int MaxIntensity = 3;
    
    private const float StartAngle = 45f;

    private const float EndAngle = -45f;

    private const float RotateDuration = 1f;
    #endregion
    
    #region Fields
    private AlphaECS.IGroup BarbecueStoveEntity;

    /// <summary>
    /// Degrees of lever rotation per pixel of horizontal drag, so a 50 pixel drag to the right
    /// turns it by -10 degrees.
    /// </summary>
    private float Scale = 0.2f;
    #endregion
    
    #region Injections
    [Inject]
    public StageToggleEntities StageToggleEntities { get; set; }
    #endregion
    
     #region MonoBehaviour
    public override void Initialize(AlphaECS.IEventSystem eventSystem, AlphaECS.IPoolManager poolManager,
        AlphaECS.GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        BarbecueStoveEntity = CreateGroup(typeof(BarbecueComponent), typeof(HeaterComponent));
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        // CombineLatest fires once both sources have emitted and again whenever either one does,
        // so the wiring below runs for each new stove entity or toggle value; the returned bool is
        // ignored and the empty Subscribe only keeps the chain alive.
        StageToggleEntities.GetStageToggleAsync("BarbecuePanel/Container", true)
            .CombineLatest(BarbecueStoveEntity.OnAdd(), (barbecueMovePanel, entity) =>
            {
                var barbecueComponent = entity.GetComponent<BarbecueComponent>();
                var heaterComponent = entity.GetComponent<HeaterComponent>();
                var absorbComponent = barbecueComponent.GetComponentInChildren<AbsorbComponent>();

                // Each wiring starts at level 0, matching the lever angle of StartAngle.
                barbecueComponent.Intensity.Value = MinIntensity;
                
                var startRotation = Quaternion.Euler(StartAngle, 0f, 0f);
                
                Vector2 delta = Vector2.zero;
                
                float currentAngle = StartAngle;
                float targetAngle = StartAngle;
                // Total sweep is 90 degrees, so each intensity step covers 30 degrees (unitAngle).
                float maxAngle = Mathf.Abs(EndAngle - StartAngle);    
                float unitAngle = maxAngle / MaxIntensity; 
                float duration = RotateDuration;
                bool isDragging = false;
                
                barbecueComponent.IsOpen
                    .DistinctUntilChanged()
                    .Where(b => !b)
                    .Subscribe(unused =>
                    {
                        // While the stove stays closed and the lever rests at its start angle, the
                        // handle is forced every frame to the component's stored rotation;
                        // TakeWhile ends this loop as soon as the stove opens or the handle is
                        // destroyed.
                        Observable
                            .EveryUpdate().TakeWhile(_ => barbecueComponent.BBQHandle != null && !barbecueComponent.IsOpen.Value)
                            .Where(_ => currentAngle == StartAngle)
                            .Subscribe(_ => {
                                barbecueComponent.BBQHandle.localRotation = Quaternion.Euler(barbecueComponent.BBQHandleRotation);
                            }).AddTo(Disposer).AddTo(barbecueComponent.Disposer);
                    }).AddTo(Disposer).AddTo(barbecueComponent.Disposer);
                
                // A drag can only start with a tool selected and at least one absorbed item; it
                // resyncs targetAngle and clears the accumulated delta.
                barbecueComponent.BBQHandle.OnBeginDragAsObservable()
                    .Where(_ => barbecueComponent.CurrentTool.Value != null && absorbComponent.Items.Count > 0)
                    .Subscribe(e =>
                    {
                        targetAngle = currentAngle;
                        delta = Vector2.zero;
                        isDragging = true;
                    }).AddTo(Disposer).AddTo(barbecueComponent.Disposer);
                
                barbecueComponent.BBQHandle.OnDragAsObservable()
                    .Where(_ => barbecueComponent.CurrentTool.Value != null && isDragging == true)
                    .Subscribe(e =>
                    {
                        // Accumulates the negated movement, so a negative delta.x at release means
                        // the net drag went to the right, toward higher intensity.
                        delta -= e.delta;

                        // The handle follows the pointer and is clamped to the 45 to -45 range;
                        // intensity is shown rounded up while dragging, e.g. an angle of 10 gives
                        // 35/30 = 1.17, which becomes level 2.
                        targetAngle = Mathf.Clamp(currentAngle - Scale * e.delta.x, EndAngle, StartAngle);
                        barbecueComponent.Intensity.Value = Mathf.CeilToInt(Mathf.Abs(targetAngle - StartAngle) / unitAngle);
                        barbecueComponent.BBQHandle.localRotation = Quaternion.Euler(targetAngle, 0f, 0f);
                        currentAngle = targetAngle;
                    }).AddTo(Disposer).AddTo(barbecueComponent.Disposer);
                
                // Clicks and drag ends share one handler, and ThrottleFrame(1) collapses events
                // that arrive within a frame to the last one.
                barbecueComponent.BBQHandle.OnPointerClickAsObservable()
                    .Merge(barbecueComponent.BBQHandle.OnEndDragAsObservable().Where(_ => isDragging))
                    .Where(_ => barbecueComponent.CurrentTool.Value != null && absorbComponent.Items.Count > 0)
                    .ThrottleFrame(1)
                    .Subscribe(_ =>
                    {
                        // A click without a drag cycles the level 0, 1, 2, 3, then back to 0.
                        if (!isDragging)
                        {
                            if (barbecueComponent.Intensity.Value + 1 > MaxIntensity)
                            {
                                barbecueComponent.Intensity.Value = MinIntensity;
                            }
                            else
                            {
                                barbecueComponent.Intensity.Value += 1;
                            }
                        }
                        else
                        {
                            // On release the level rounds in the drag direction: at 10 degrees a
                            // rightward drag gives level 2, a leftward one gives level 1.
                            if (delta.x < 0)
                            {
                                barbecueComponent.Intensity.Value = Mathf.CeilToInt(Mathf.Abs(targetAngle - StartAngle) / unitAngle);
                            }
                            else
                            {
                                barbecueComponent.Intensity.Value =
                                    Mathf.FloorToInt(Mathf.Abs(targetAngle - StartAngle) / unitAngle);
                            }
                        }
                        // Snaps the lever to its level angle, so level 2 gives 45 - 60 = -15, and
                        // scales the tween time by distance: 25 degrees takes 25/90 of a second.
                        targetAngle = StartAngle - unitAngle * barbecueComponent.Intensity.Value;
                        duration = Mathf.Abs(currentAngle - targetAngle) / maxAngle * RotateDuration;
                        
                        EventSystem.Publish(new BBQLeverMoveStartedEvent());
                        barbecueComponent.BBQHandle.DOLocalRotateQuaternion(Quaternion.Euler(new Vector3(targetAngle, 0f, 0f)), duration).OnComplete(()=>
                        {
                            // currentAngle is updated only when the tween completes, so the
                            // per-frame reset above waits for the lever to settle.
                            currentAngle = targetAngle;
                            EventSystem.Publish(new BBQLeverMoveFinishedEvent());
                        });
                        
                        isDragging = false;
                    }).AddTo(Disposer).AddTo(heaterComponent.Disposer).AddTo(barbecueComponent.Disposer);
                
                barbecueComponent.Intensity
                    .DistinctUntilChanged()
                    .Subscribe(i =>
                    {
                        // Any non-zero level opens the stove, and heat scales linearly with the
                        // level through the heater's conductivity.
                        barbecueComponent.IsOpen.Value = i != 0;
                        heaterComponent.HeatIntensity.Value = heaterComponent.HeatConductivity * i;

                        if (barbecueComponent.CurrentTool.Value != null && barbecueComponent.CurrentToolType.Value == BarbecueToolType.Plate )
                        {
                            barbecueComponent.CurrentTool.Value.GetComponent<Animator>().SetInteger(AnimatorParameters.BBQState, i);
                        }
                    }).AddTo(Disposer).AddTo(heaterComponent.Disposer).AddTo(barbecueComponent.Disposer);

                heaterComponent.HeatIntensity
                    .DistinctUntilChanged().Pairwise()
                    .Subscribe(e =>
                    {
                        // Pairwise emits from the second distinct value onward; going from no heat
                        // to some heat hides the panel and signals heating start, and the reverse
                        // signals completion.
                        if (e.Previous <= 0f && e.Current > 0f)
                        {
                            barbecueMovePanel.IsOn = false;
                            EventSystem.Publish(new BBQHeatingStart());
                        }
                        else if (e.Previous > 0f && e.Current <= 0f)
                        {
                            EventSystem.Publish(new BBQHeatingCompleted());
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(barbecueMovePanel.Disposer)
                    .AddTo(heaterComponent.Disposer);

                // Closing the stove or removing its last absorbed item resets heat and tweens the
                // lever home. Setting intensity to 0 here also closes the stove, and
                // DistinctUntilChanged stops that from re-triggering this handler.
                barbecueComponent.IsOpen
                    .DistinctUntilChanged()
                    .Where(b => !b)
                    .Select(_ => true)
                    .Merge(
                        absorbComponent.Items.ObserveCountChanged()
                            .Pairwise()
                            .Where(count => count.Previous != 0 && count.Current == 0)
                            .Select(_ => true)
                    )
                    .Where(_ => barbecueComponent.BBQHandle != null)
                    .Subscribe(_ =>
                    {
                        barbecueComponent.Intensity.Value = 0;
                        heaterComponent.HeatIntensity.Value = 0;
                        // The return time is proportional to the remaining distance, so from -15
                        // degrees it takes 60/90 of a second.
                        duration = Mathf.Abs(currentAngle - StartAngle) / maxAngle * RotateDuration;

                        barbecueComponent.BBQHandle.DOLocalRotateQuaternion(startRotation, duration).OnComplete(()=>
                        {
                            targetAngle = StartAngle;
                            currentAngle = StartAngle;
                        });
                    }).AddTo(Disposer).AddTo(barbecueComponent.Disposer).AddTo(heaterComponent.Disposer).AddTo(absorbComponent.Disposer);

                return true;
            }).Subscribe().AddTo(Disposer);
    }
    #endregion
}
