/*
 * Moves customer characters between states based on the camera and on walking. The system stores
 * the first camera's CameraComponent. For each character with view, eater, walker, customer and
 * animator components, it then watches the camera state and the walker's arrival. When the camera
 * becomes Idle on a Table or Feeding target, a Waiting character moves to Feeding if it has a dish
 * and to Sitting if it does not. An Entering character that arrives at a seat sits down, and a
 * Leaving character that arrives becomes Patrolling one frame later.
 */
using AlphaECS;
using AlphaECS.Unity;
using System;
using UniRx;
using UnityEngine;
using Zenject;

public class CharacterSystem : SystemBehaviour
{
	private IGroup characters;
	private IGroup cameras;
	private IGroup doors;
	private IGroup seats;

    public float SingleCustomerPercentage = 0.1f;
    public RangedFloat CustomerEnterInterval = new RangedFloat(2f, 5f);
    
    [Inject]
    private StageToggleEntities StageToggleEntities { get; set; }

    /// <summary>
    /// Set from the first camera added; the character subscriptions read it, so a camera must be
    /// present before characters are added.
    /// </summary>
    private CameraComponent CameraComponent { get; set; }
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager, GroupFactory groupFactory)
    {
        base.Initialize(eventSystem, poolManager, groupFactory);

        cameras = CreateGroup(
            typeof(Camera),
            typeof(CameraComponent)
            );
        
        characters = CreateGroup(
           typeof(ViewComponent),
           typeof(CharacterComponent),
           typeof(EaterComponent),
           typeof(WalkerComponent),
           typeof(CustomerComponent),
           typeof(Animator)
       );

        doors = CreateGroup(
           typeof(DoorComponent)
           );
        seats = CreateGroup(
           typeof(SeatComponent)
           );

    }

    public override void OnEnable()
    {
        base.OnEnable();

        cameras.OnAdd().First().Subscribe(entity =>
        {
            this.CameraComponent = entity.GetComponent<CameraComponent>();
        }).AddTo(Disposer);

        characters.OnAdd()
            .Subscribe(entity =>
            {
                var viewComponent = entity.GetComponent<ViewComponent>();
                var eater = entity.GetComponent<EaterComponent>();
                var animator = entity.GetComponent<Animator>();
                var walker = entity.GetComponent<WalkerComponent>();
                var character = entity.GetComponent<CharacterComponent>();

				// Wait for the camera targeting the table or feeding
				CameraComponent.State
					.DistinctUntilChanged()
					.Where(s => s == CameraState.Idle)
					.Subscribe(s =>
					{
						// Reads the target at the moment the camera settles.
						var target = this.CameraComponent.CameraTarget.Value;
						if (target.Type == CameraTargetTag.Table ||
							target.Type == CameraTargetTag.Feeding)
						{
							if (character.State.Value == CharacterState.Waiting)
							{
								// A dish already assigned sends the waiting character straight to
								// Feeding.
								if (eater.CurrentDish != null)
								{
									character.State.Value = CharacterState.Feeding;
								}
								else
								{
									character.State.Value = CharacterState.Sitting;
								}
							}
						}

					}).AddTo(Disposer).AddTo(viewComponent.Disposer);


						// Only arrivals while Entering or Leaving count; arrivals in any other
						// state are ignored.
						walker.HasArrived
                     .DistinctUntilChanged()
                     .Where(b => b && (
                        character.State.Value == CharacterState.Entering ||
                        character.State.Value == CharacterState.Leaving))
                     .Subscribe(b =>
                     {
                         if (character.State.Value == CharacterState.Entering)
                         {
                             // An Entering character that arrives anywhere other than a seat keeps
                             // its current state.
                             if (walker.Target.Value.GetComponent<SeatComponent>() == null)
                             {
                                 return;
                             }
                             character.State.Value = CharacterState.Sitting;
                         }
                         else if (character.State.Value == CharacterState.Leaving)
                         {
                             // Patrolling is set on the next frame rather than during this
                             // emission.
                             Observable.NextFrame().Subscribe(_ =>
                             {
                                 character.State.Value = CharacterState.Patrolling;
                             }).AddTo(viewComponent.Disposer);
                     }
                     })
                     .AddTo(viewComponent.Disposer);

            })
            .AddTo(Disposer);
	}
}
