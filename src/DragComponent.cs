/*
 * Collects the settings and runtime state of one drag. Settings cover raycast masks and reach,
 * screen, drag and release offsets, and release-behaviour flags. Runtime state includes reactive
 * activate, ready, dragging, target and hit-object values, plus cached start positions, renderers
 * and colliders kept out of the Inspector. Pointer and disable events are exposed as observable
 * streams.
 */
using System;
using UnityEngine;
using AlphaECS.Unity;
using UniRx;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using SubjectNerd.Utilities;
using System.Collections.Generic;

/// <summary>
/// Drag component.
/// </summary>
public class DragComponent : ComponentBehaviour
{
    /// <summary>
    /// 触摸层级
    /// </summary>
    public LayerMask draggerMask = -1;

    /// <summary>
    /// 释放层级
    /// </summary>
    public LayerMask releaseMask = 0;

    /// <summary>
    /// The range of raycast to detect TouchObject
    /// </summary>
    public float MaxDistance = 10f;

    public float Duration = 0.2f;

    /// <summary>
    /// The cast angle of a cube with side of MaxDistance to detect TouchObject
    /// </summary>
    [MinMaxRange(0, 90)]
    public RangedFloat Angle = new RangedFloat(0, 60);

    public Vector2 DragScreenOffset = Vector2.zero;

    public Vector3 DragOffset = Vector3.zero;

    public Vector3 ReleaseOffset = Vector3.zero;

    [HideInInspector]
    public float MaxDragDistance;

    [HideInInspector]
    public float StartDragTime;

    /// <summary>
    /// Of the release flags, only DestroyTargetAfterReleaseFalse, BackToOriginAfterReleaseTrue and
    /// RenderTouchObjectWhileDragging start true.
    /// </summary>
    public bool VerticleCheckRelease;

    public bool InactiveTargetAfterReleaseFalse;

    public bool DestroyTargetAfterReleaseTrue;

    [HideInInspector]
    public bool Release;

    public bool DestroyTargetAfterReleaseFalse = true;

    /// <summary>
    /// FormerlySerializedAs also loads data stored under the given name into this field.
    /// </summary>
    [FormerlySerializedAs("BackToOriginAfterDrag")]
    public bool BackToOriginAfterReleaseTrue = true;

    [FormerlySerializedAs("RenderHitObjectWhileDragging")]
    public bool RenderTouchObjectWhileDragging = true;

    /// <summary>
    /// Activate starts true, while IsReady and Dragging start false.
    /// </summary>
    public BoolReactiveProperty Activate = new BoolReactiveProperty(true);

    public BoolReactiveProperty IsReady = new BoolReactiveProperty();

    public BoolReactiveProperty Dragging = new BoolReactiveProperty();

    /// <summary>
    /// Target and HitObject notify subscribers when they change; TouchObject below is a plain
    /// hidden field with no notifications.
    /// </summary>
    public GameObjectReactiveProperty Target = new GameObjectReactiveProperty();

    [HideInInspector]
    public GameObject TouchObject;

    public GameObjectReactiveProperty HitObject = new GameObjectReactiveProperty();

    /// <summary>
    /// Initialised from Vector2.zero, which converts implicitly to a zero Vector3.
    /// </summary>
    [HideInInspector]
    public Vector3 StartDragPosition = Vector2.zero;

    [HideInInspector]
    public Vector3 StartPosition = Vector3.zero;

    [HideInInspector]
    public Vector3 Position = Vector3.zero;

    [HideInInspector]
    public List<Renderer> Renderers = new List<Renderer>();

    [HideInInspector]
    public List<Collider> Colliders = new List<Collider>();

    /// <summary>
    /// The five pointer streams and OnDisable have no initialiser here, so they stay null until
    /// assigned.
    /// </summary>
    public IObservable<PointerEventData> OnPointerDown;

    public IObservable<PointerEventData> OnBeginDrag;

    public IObservable<PointerEventData> OnDrag;

    public IObservable<PointerEventData> OnEndDrag;

    public IObservable<PointerEventData> OnPointerUp;

    public IObservable<Unit> OnDisable;
}
