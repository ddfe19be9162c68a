/*
 * Moves a transform along a Bezier path by tweening a progress value with DOTween and placing the
 * target at that path point on each update.
 */
using AlphaECS.Unity;
using UnityEngine;
using DG.Tweening;


public class MoveSystem : SystemBehaviour {
    public void DoPath(Transform target, BezierPath path, bool orienttopath, float duration, Ease easetype, float start = 0, float end = 1)
    {
        // Both bounds are clamped, so start -1 and end 3 sweep progress from 0 to 1.
        float progress = Mathf.Clamp01(start);          
        var tween = DG.Tweening.DOTween.To(() => progress,
              x => progress = x,
              Mathf.Clamp01(end),
              duration);
        tween.SetEase(easetype);
        tween.OnUpdate(() => {

            var p = path.GetPoint(progress);
            target.transform.position = p;
            if (orienttopath)
                target.transform.LookAt(p + path.GetDirection(progress));
        } );
    }
}
