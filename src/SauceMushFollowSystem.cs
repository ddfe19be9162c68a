/*
 * Moves each sauce mush's BottomJoint between two parents as its selection changes, for entities
 * that have both a SauceMushComponent and an Animator. Selecting reparents BottomJoint to the
 * mush's grandparent, so it stops following the mush's own transform. Deselecting puts it back
 * under the mush. DistinctUntilChanged skips repeated selection values.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;
using UnityEngine;

public class SauceMushFollowSystem : SystemBehaviour
{
    private IGroup SauceMushEntities;

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        SauceMushEntities = CreateGroup(typeof(SauceMushComponent), typeof(Animator));
    }

    public override void OnEnable()
    {
        base.OnEnable();

        SauceMushEntities.OnAdd().Subscribe(entity =>
        {
            var sauceMush = entity.GetComponent<SauceMushComponent>();
            // Captured once at add time from TopJoint, then written back to TopJoint after
            // every change.
            var topJointLocalPosition = sauceMush.TopJoint.localPosition;

            sauceMush.IsSelected.DistinctUntilChanged().Subscribe(b => 
            {
                if (b)
                {
                    // SetParent with one argument keeps BottomJoint's world position, so
                    // reparenting does not make it jump.
                    sauceMush.BottomJoint.SetParent(sauceMush.transform.parent.parent);
                }
                else
                {
                    sauceMush.BottomJoint.SetParent(sauceMush.transform);
                }
                sauceMush.TopJoint.localPosition = topJointLocalPosition;
            })
            .AddTo(Disposer)
            .AddTo(sauceMush.Disposer);
        })
        .AddTo(Disposer);
    }
}
