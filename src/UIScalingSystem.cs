/*
 * Sets each CanvasScaler's width/height match from the device aspect ratio. Square, 1:1, 4:3 and
 * 3:2 use 1 (match height); 16:9 and 16:10 use 0 (match width); any other ratio falls back to 1.
 * The value is chosen once in Initialize and applied to each entity with CanvasScaler and Canvas
 * as it joins the group.
 */
using AlphaECS;
using UniRx;
using UnityEngine.UI;

public class UIScalingSystem : AlphaECS.Unity.SystemBehaviour
{
    /// <summary>
    /// Any inspector value in the 0–1 range is overwritten in Initialize by the aspect-ratio
    /// switch.
    /// </summary>
    [UnityEngine.Range(0, 1)]
    public float MatchWidthOrHeight;
    
    private IGroup CanvasScalers;


    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        switch (Devices.AspectRatio)
        {
            case AspectRatio.Square:
            case AspectRatio.Custom1to1:
            case AspectRatio.iPad4to3:
            case AspectRatio.iPad3to2:
                MatchWidthOrHeight = 1;
                break;
            case AspectRatio.Widescreen16to9:
            case AspectRatio.Monitor16to10:
                MatchWidthOrHeight = 0;
                break;
            default:
                MatchWidthOrHeight = 1;
                break;
        }
        
        CanvasScalers = CreateGroup(typeof(CanvasScaler), typeof(UnityEngine.Canvas));
    }

    public override void OnEnable()
    {
        base.OnEnable();
        CanvasScalers
            .OnAdd()
            .Subscribe(entity =>
            {
                var canvasScaler = entity.GetComponent<CanvasScaler>();
                // The field is read at add time, so changing it later does not reach scalers that
                // were already added.
                canvasScaler.matchWidthOrHeight = MatchWidthOrHeight;
            })
            .AddTo(Disposer);
    }
}
