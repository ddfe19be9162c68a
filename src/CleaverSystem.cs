/*
 * Turns a click on an interactable's touch area into a cleaver cut across the screen while the
 * knife type is Cleaver. The camera and knife references are filled in once both a camera entity
 * and a knife entity exist, and only then are interactable entities subscribed. Each click builds
 * a plane through the camera position and two points on the far clip plane. Those two points lie
 * half of Vector away from the click on either side. The plane is published as SliceData together
 * with a camera shake.
 */
using System;
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;
using Zenject;
using System.Linq;

public class CleaverSystem : SystemBehaviour
{
    Camera Camera;
    CameraComponent CameraComponent;
    KnifeComponent KnifeComponent;

    [Range(0, 100)] public float Distance = 20;
    /// <summary>
    /// Screen-space extent of the cut segment, in pixels; each end lies half of this away from the
    /// click.
    /// </summary>
    public Vector2 Vector = new Vector2(300, 1500);

    IGroup Cameras;
    IGroup KnifeEntities;
    IGroup InteractableEntities;
    bool dependenciesLoaded;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        Cameras = CreateGroup(typeof(CameraComponent), typeof(Camera));
        InteractableEntities = CreateGroup(typeof(InteractableComponent), typeof(LineComponent));
        KnifeEntities = CreateGroup(typeof(KnifeComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        dependenciesLoaded = false;

        // CombineLatest fires again whenever a new camera or knife is added; OnDependenciesLoaded
        // runs only the first time.
        Cameras.OnAdd().CombineLatest(KnifeEntities.OnAdd(), (cameraEntity, knifeEntity) =>
        {
            Camera = cameraEntity.GetComponent<Camera>();
            CameraComponent = cameraEntity.GetComponent<CameraComponent>();
            KnifeComponent = knifeEntity.GetComponent<KnifeComponent>();
            if (!dependenciesLoaded)
            {
                dependenciesLoaded = true;
                OnDependenciesLoaded();
            }
            return true;
        }).Subscribe().AddTo(Disposer);
    }
    
    void OnDependenciesLoaded()
    {
        InteractableEntities.OnAdd().Subscribe(entity =>
        {
            var interactable =  entity.GetComponent<InteractableComponent>();
            // The z value used for the start and end points, just beyond the near clip plane; it
            // is read once per interactable when its entity is added.
            var dis = Camera.nearClipPlane + 0.01f;
            for (var i = 0; i < interactable.TouchAreas.Length; i++)
            {
                if (interactable.TouchAreas[i] == null)
                {
                    continue;
                }

                // TakeWhile comes first, so the first click after KnifeComponent becomes null ends
                // the subscription for good before Where dereferences it; Where then drops clicks
                // unless the knife type is Cleaver.
                interactable.TouchAreas[i].OnPointerClickAsObservable().TakeWhile(_ => KnifeComponent != null).Where(_ => KnifeComponent.Type.Value == KnifeType.Cleaver).Subscribe(e =>
                {
                    Vector3 source = new Vector3(e.position.x, e.position.y, dis);
                    // With the default Vector (300, 1500), a click at (500, 400) gives rightCorner
                    // (650, 1150) and leftCorner (350, -350).
                    Vector3 rightCorner = source + 0.5f * new Vector3(Vector.x, Vector.y, 0);
                    Vector3 leftCorner  = source - 0.5f * new Vector3(Vector.x, Vector.y, 0);

                    Vector3 cameraPosition = Camera.transform.position;
                    // Both corners are projected to the far clip plane, so together with the
                    // camera position the plane contains the view rays through both corners.
                    Vector3 dest = Camera.ScreenToWorldPoint(new Vector3(rightCorner.x, rightCorner.y, Camera.farClipPlane));
                    Vector3 top = Camera.ScreenToWorldPoint(new Vector3(leftCorner.x, leftCorner.y, Camera.farClipPlane));
                    Plane p = new Plane(cameraPosition, dest, top);

                    EventSystem.Publish(new SliceData {Start = rightCorner, Vertices = new[]{cameraPosition, dest, top}, End = leftCorner, Camera = Camera, Release = true, Plane = p, KnifeType = KnifeType.Cleaver});
                    EventSystem.Publish(new CameraVFXEvent {VFX = CameraVFX.Shake});
                }).AddTo(Disposer).AddTo(interactable.Disposer);
            }
        }).AddTo(Disposer);
    }
}
