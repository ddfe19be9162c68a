/*
 * A waypoint step asset that holds a walker at a door until a door is open or the character is no
 * longer entering. The returned sequence holds a one-second tween whose OnStart pauses the
 * walker's sequence and builds a DoorComponent group through the passed system. It then watches
 * each door's IsOpen. While a door is closed and the character is entering, the Animator's
 * Knocking flag follows ShouldKnock. Otherwise the flag is cleared, the walker resumes and the
 * door subscriptions are dropped.
 */
using AlphaECS;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Waypoint Sequence/Wait For Door Sequence")]
public class WaitForDoorSequence : WaypointSequence
{
    /// <summary>
    /// Filled lazily inside OnStart from the project container.
    /// </summary>
    IEventSystem EventSystem;

    public bool ShouldKnock;

    public override Sequence GetSequence(ISystem system, IEntity walkerEntity, WaypointComponent target)
    {
        if (!walkerEntity.HasComponent<ViewComponent>())
        {
            Debug.LogWarning("No view component found for transition " + name);
            return null;
        }
        if (!walkerEntity.HasComponent<Animator>())
        {
            Debug.LogWarning("No animator found for transition " + name);
            return null;
        }
        if (!walkerEntity.HasComponent<WalkerComponent>())
        {
            Debug.LogWarning("No walker component found for transition " + name);
            return null;
        }
        var playerTransform = walkerEntity.GetComponent<ViewComponent>().Transforms[0];
        var animator = walkerEntity.GetComponent<Animator>();
        var walker = walkerEntity.GetComponent<WalkerComponent>();
        var character = walkerEntity.GetComponent<CharacterComponent>();
        float WaitTime = 1f;
        // Tweens a local from 1 to 0 over one second, used only for its duration and OnStart hook.
        var waitForDoor = DOTween.To(() => WaitTime, x => WaitTime = x, 0, 1);
        var defaultSequence = DOTween.Sequence();
        defaultSequence.Append(waitForDoor);
        // hasFired and doorWait are shared by every door callback from this call, so the first
        // qualifying door resumes the walker and later ones do nothing.
        bool hasFired = false;
        var doorWait = new CompositeDisposable();
        waitForDoor.OnStart(() =>
       {
           if (walker != null && walker.CurrentWaypointSequence != null && !hasFired)
           {
               walker.CurrentWaypointSequence.Pause();
               if (EventSystem == null)
               {
                   EventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
               }
               // Expects system to be a SystemBehaviour, since CreateGroup is called on the cast
               // result.
               var s = system as SystemBehaviour;
               var enteringAStoreGroup = s.CreateGroup(typeof(DoorComponent));
               // This OnAdd subscription belongs to the walker's Disposer, not to doorWait, so
               // clearing doorWait stops the IsOpen watches but not the group watch.
               enteringAStoreGroup
                   .OnAdd()
                   .Subscribe((entity) =>
                       {
                           var door = entity.GetComponent<DoorComponent>();
                           // StartWith emits the current value at once, so a door that is already
                           // open releases the walker without waiting for a change.
                           door.IsOpen
                                .DistinctUntilChanged()
                                .StartWith(door.IsOpen.Value)
                               .Subscribe(isOpen =>
                               {
                                   // Example: door closed, character Entering and ShouldKnock true
                                   // sets Knocking true; once IsOpen turns true, the else branch
                                   // runs a single time.
                                   if (!isOpen && character.State.Value == CharacterState.Entering && !hasFired)
                                   {
                                       animator.SetBool(AnimatorParameters.Knocking, ShouldKnock);
                                   }
                                   else if (!hasFired)
                                   {
                                       hasFired = true;
                                       animator.SetBool(AnimatorParameters.Knocking, false);
                                       walker.CurrentWaypointSequence.Play();
                                       // Clear disposes every IsOpen subscription collected in
                                       // doorWait.
                                       doorWait.Clear();
                                   }
                               }).AddTo(doorWait);
                       })
                       .AddTo(walker.Disposer);
           }
       });
        return defaultSequence;
    }
}
