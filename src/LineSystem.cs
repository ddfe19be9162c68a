/*
 * Draws a screen-space line while the player drags across a line entity's touch areas, and
 * publishes SliceData events that describe the cutting plane through the camera. Nothing is wired
 * until the first camera entity arrives. After that, each line entity is paired with a knife
 * entity and gets its own subscriptions: touch areas follow the knife type, pointer down starts a
 * per-frame preview loop, pointer up publishes the released cut, deselection hides the line, and
 * LineEnterEvent and LineExitEvent recolour it. The public Occupied flag is shared by all line
 * entities. SliceProgressEvent raises it, SliceCompletedEvent lowers it, and it blocks new drags
 * in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using AlphaECS.Unity;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class LineSystem : SystemBehaviour
{
    [Inject]
    public CameraEntities CameraEntities { get; set; }
    /// <summary>
    /// Shared by every wired line entity; while it is true, pointer down and pointer up on any
    /// touch area are ignored.
    /// </summary>
    public bool Occupied;
    
    private Camera Camera;
    private IGroup Cameras;
    private IGroup LineEntities;
    private IGroup KnifeEntities;
    /// <summary>
    /// When false, the per-frame preview SliceData events during a drag are not published; the
    /// release event still is.
    /// </summary>
    public bool EnableIndication = true;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        // Only the first camera added is used, and all line wiring waits for it, so Camera is
        // already set when any line handler runs.
        Cameras = CreateGroup(typeof(UnityEngine.Camera), typeof(CameraComponent));
        LineEntities = CreateGroup(typeof(InteractableComponent), typeof(ViewComponent), typeof(LineComponent), typeof(LineRenderer));
        KnifeEntities = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        
        Cameras.OnAdd()
            .FirstOrDefault()
            .Subscribe(entity =>
            {
                Camera = entity.GetComponent<UnityEngine.Camera>();

                OnDependenciesLoaded();
            })
            .AddTo(Disposer);
    }

    private void OnDependenciesLoaded()
    {
        // CombineLatest fires again whenever a line or knife entity is added, so each later add
        // pairs with the latest of the other; a line entity is wired only on its first pairing.
        var wiredLines = new HashSet<object>();
        // CombineLatest emits only once each source has produced at least one entity, so lines
        // added before any knife wait for the first knife.
        Observable.CombineLatest(
            LineEntities.OnAdd(),
            KnifeEntities.OnAdd(),
            (lineEntity, knifeEntity) =>
            {
                // Repeat pairings return false and change nothing, and the returned value is
                // discarded, so a line stays bound to the knife it was first paired with.
                if (!wiredLines.Add(lineEntity)) return false;
                var interactable = lineEntity.GetComponent<InteractableComponent>();
                var knifeComponent = knifeEntity.GetComponent<KnifeComponent>();
                var view = lineEntity.GetComponent<ViewComponent>();
                var linebase = lineEntity.GetComponent<LineComponent>();
                var line = lineEntity.GetComponent<LineRenderer>();

                Dictionary<GameObject, bool> hits = new Dictionary<GameObject, bool>();
                // A depth just beyond the near clip plane, so ScreenToWorldPoint places both line
                // points right in front of the camera.
                float z = Camera.nearClipPlane + 0.01f;
                Vector3 distance = Vector3.zero;
                // Press timestamp, read on release to tell a tap from a drag.
                float time = 0;
                
                line.sortingOrder = 2;

                // Touch areas are active only while a knife other than None is chosen;
                // DistinctUntilChanged skips repeats of the same type.
                knifeComponent.Type
                    .DistinctUntilChanged()
                    .Subscribe(k =>
                    {
                        for (int t = 0; t < interactable.TouchAreas.Length; t++)
                        {
                            if (interactable.TouchAreas[t] == null) continue;

                            if (k != KnifeType.None)
                            {
                                interactable.TouchAreas[t].gameObject.SetActive(true);
                            }
                            else
                            {
                                interactable.TouchAreas[t].gameObject.SetActive(false);
                            }
                        }})
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);
                
                for (int i = 0; i < interactable.TouchAreas.Length; i++)
                {
                    if (interactable.TouchAreas[i] == null) continue;

                    interactable.TouchAreas[i]
                        .OnPointerDownAsObservable()
                        .Where(a => !Occupied && (knifeComponent.Type.Value == KnifeType.None || knifeComponent.Type.Value == KnifeType.BreadKnife))
                        .Subscribe(e =>
                    {
                        // Setting IsSelected starts the per-frame loop below, which runs until
                        // IsSelected turns false, either on release or on a knife change.
                        interactable.IsSelected.Value = true;
                        time = Time.time;
                        
                        // Holds the last published end point, so preview events go out only on
                        // frames where the end has moved; because End always carries the positive
                        // z, the first frame always publishes.
                        Vector3 end = Vector3.zero;
                        line.enabled = true;
                        linebase.Start = new Vector3(e.position.x, e.position.y, z);
                        // Both points start at the press position, giving a zero-length line until
                        // the first frame moves the end.
                        var start = Camera.ScreenToWorldPoint(linebase.Start);
                        line.SetPosition(0, start);
                        line.SetPosition(1, start);

                        Observable.EveryUpdate()
                            .TakeWhile(x => interactable.IsSelected.Value == true)
                            .Subscribe(x =>
                            {
                                // Picking a knife other than None or BreadKnife mid-drag
                                // deselects; the current frame still finishes, and TakeWhile stops
                                // the loop on the next one.
                                if (knifeComponent.Type.Value != KnifeType.None &&
                                    knifeComponent.Type.Value != KnifeType.BreadKnife)
                                {
                                    interactable.IsSelected.Value = false;
                                }

                                // The end is read from the pointer-down event object on every
                                // frame.
                                linebase.End = new Vector3(e.position.x, e.position.y, z);
                                line.SetPosition(1, Camera.ScreenToWorldPoint(linebase.End));

                                if (EnableIndication && end != linebase.End)
                                {
                                    // The plane passes through the camera position and through
                                    // both screen points pushed out to the far clip plane, so it
                                    // contains the view rays through start and end and cuts
                                    // everything seen along the line; swapping start and end flips
                                    // its normal.
                                    var origin = Camera.transform.position;
                                    var p1 = Camera.ScreenToWorldPoint(new Vector3(linebase.Start.x, linebase.Start.y, Camera.farClipPlane));
                                    var p2 = Camera.ScreenToWorldPoint(new Vector3(linebase.End.x, linebase.End.y, Camera.farClipPlane));
                                    var plane = new Plane(origin, p1, p2);

                                    // Release false marks this as a preview of the cut rather than
                                    // the final one.
                                    EventSystem.Publish(new SliceData
                                    {
                                        Start = linebase.Start,
                                        Vertices = new Vector3[] { Camera.transform.position, p1, p2 },
                                        End = linebase.End,
                                        Camera = Camera,
                                        Release = false,
                                        Plane = plane,
                                        KnifeType = knifeComponent.Type.Value
                                    });

                                    end = linebase.End;
                                }
                            })
                            .AddTo(Disposer)
                            .AddTo(view.Disposer);
                    })
                    .AddTo(Disposer);

                    interactable.TouchAreas[i]
                        .OnPointerUpAsObservable()
                        .Where(a => !Occupied && isActiveAndEnabled && interactable.IsSelected.Value)
                        .Subscribe(e =>
                    {
                        float pointerDistance = Vector3.Distance(linebase.Start, new Vector3(e.position.x, e.position.y, z));
                        
                        // A release within 0.12 seconds and under 15 pixels from the start is a
                        // tap. For example, a press at (100, 100) released 0.05 s later at (108,
                        // 106) is 10 pixels away, so distance is left unchanged.
                        if (!(Time.time < time+0.12f && pointerDistance < 15))
                        {
                            distance = linebase.End - linebase.Start;
                        }
                        
                        // Deselecting ends the preview loop and, through the IsSelected subscriber
                        // below, hides the line and clears hits.
                        interactable.IsSelected.Value = false;
                        var origin = Camera.transform.position;
                        var p1 = Camera.ScreenToWorldPoint(new Vector3(linebase.Start.x, linebase.Start.y, Camera.farClipPlane));
                        var p2 = Camera.ScreenToWorldPoint(new Vector3(linebase.End.x, linebase.End.y, Camera.farClipPlane));
                        var plane = new Plane(origin, p1, p2);

                        // Release true marks the final cut, and it is published for taps as well
                        // as drags.
                        EventSystem.Publish(new SliceData
                        {
                            Start = linebase.Start,
                            Vertices = new Vector3[] {Camera.transform.position, p1, p2},
                            End = linebase.End,
                            Camera = Camera,
                            Release = true,
                            Plane = plane,
                            KnifeType = knifeComponent.Type.Value
                        });
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);
                }
                
                // Each change to false resets both points, disables the line and clears hits, so
                // colour feedback starts fresh on the next drag.
                interactable.IsSelected
                    .DistinctUntilChanged()
                    .Where(b => !b)
                    .Subscribe(_ =>
                    {
                        if (line.enabled)
                        {
                            line.SetPosition(0, Vector3.zero);
                            line.SetPosition(1, Vector3.zero);
                            line.enabled = false;
                        }

                        hits.Clear();
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);
                
                // hits keeps one entry per target the line touches, recording whether that target
                // can be sliced; the line turns green if any entry can be sliced and red
                // otherwise.
                EventSystem
                    .OnEvent<LineEnterEvent>()
                    .Subscribe(e =>
                    {
                        if (!hits.ContainsKey(e.Target))
                        {
                            hits.Add(e.Target, e.CanSlice);
                        }
                        else
                        {
                            hits[e.Target] = e.CanSlice;
                        }
                        
                        if (hits.Where(x => x.Value == true).Any())
                        {
                            line.startColor = Color.green;
                            line.endColor = Color.green;
                        }
                        else
                        {
                            line.startColor = Color.red;
                            line.endColor = Color.red;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);

                EventSystem
                    .OnEvent<LineExitEvent>()
                    .Subscribe(e =>
                    {
                        // The line turns white only once no targets remain; otherwise it keeps the
                        // colour set by the last enter event.
                        if (hits.ContainsKey(e.Target))
                        {
                            hits.Remove(e.Target);
                        }

                        if (hits.Count == 0)
                        {
                            line.startColor = Color.white;
                            line.endColor = Color.white;
                        }
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);

                // Each wired line adds its own copy of these two handlers, and the guards make
                // every flip of Occupied after the first a no-op.
                EventSystem
                    .OnEvent<SliceProgressEvent>()
                    .Where(_ => !Occupied)
                    .Subscribe(_ =>
                    {
                        Occupied = true;
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);

                EventSystem
                    .OnEvent<SliceCompletedEvent>()
                    .Where(_ => Occupied)
                    .Subscribe(_ =>
                    {
                        Occupied = false;
                    })
                    .AddTo(Disposer)
                    .AddTo(view.Disposer);
                
                return true;
            })
            .Subscribe()
            .AddTo(Disposer);
    }
}
