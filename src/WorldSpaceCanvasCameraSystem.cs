/*
 * Assigns the scene camera to world-space canvases. When the camera entity is ready, the Camera on
 * its first child is stored, and each canvas added to the group afterwards gets it as worldCamera.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;
using AlphaECS;
using AlphaECS.Unity;

public class WorldSpaceCanvasCameraSystem : SystemBehaviour
{
    IGroup WorldSpaceCanvases;
    Camera MainCamera;

    [Inject] StreamSystem StreamSystem { get; set; }

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        WorldSpaceCanvases = CreateGroup(typeof(Canvas));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        StreamSystem.CameraReady.Subscribe(entity =>
        {
            MainCamera = entity.GetComponent<Camera>().transform.GetChild(0).GetComponent<Camera>();
            
            // The group subscription starts only after the first CameraReady, and each further
            // CameraReady adds another one.
            WorldSpaceCanvases.OnAdd().Subscribe(e =>
            {
                var canvas = e.GetComponent<Canvas>();
                
                // Canvases in any other render mode keep their worldCamera unchanged.
                if (canvas.renderMode != RenderMode.WorldSpace)
                {
                    return;
                }
                
                canvas.worldCamera = MainCamera;
            }).AddTo(Disposer);
        }).AddTo(Disposer);
    }
}
