/*
 * Turns a stage toggle into a one-shot command. Switching it on makes its MovableTargetComponent
 * the target of the linked movable, and the toggle is switched back off on the next frame.
 */
using AlphaECS;
using AlphaECS.Unity;
using UniRx;

public class MovableTargetSystem : SystemBehaviour
{
    #region Private Instances

    public MovableTargetSystem() { }
    private IGroup MovableTargetEntities { get; set; }

    #endregion

    #region SystemBehaviour

    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);
        MovableTargetEntities = CreateGroup(typeof(MovableTargetComponent), typeof(StageToggle));
    }

    public override void OnEnable()
    {
        base.OnEnable();

		// Register Movable targets
		MovableTargetEntities
			.OnAdd()
			.Subscribe(entity =>
			{
				MovableTargetComponent movableTarget = entity.GetComponent<MovableTargetComponent>();
				StageToggle toggle = entity.GetComponent<StageToggle>();

				toggle.isOn
					.DistinctUntilChanged()
					.Subscribe(isOn =>
					{
						// The link is read on each switch-on, so it may be set after registration;
						// with no link the toggle is left on.
						MovableComponent movableComponent = movableTarget.movableComponent;

						if (movableComponent == null)
						{
							return;
						}

						// The reset to false made below also arrives here and is ignored.
						if (!isOn)
						{
							return;
						}

						movableComponent.MovableTarget.Value = movableTarget;
						
						// on turning of a toggle it does that without the targetentity being there
						// When it turns on again then it becomes misaligned.
						Observable
							.NextFrame()
							.Subscribe(_ => 
                            {
                                // Resetting lets the next switch-on pass DistinctUntilChanged
                                // again.
                                toggle.isOn.Value = false;
                            })
							.AddTo(Disposer)
							.AddTo(toggle.Disposer);
						
					})
					.AddTo(Disposer)
					.AddTo(movableTarget.Disposer);
			})
			.AddTo(Disposer);
    }

    #endregion
}
