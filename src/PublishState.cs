/*
 * Packs the context's animator, path hash, state info, layer index and Enter or Exit state into an
 * AnimatorStateEvent. It publishes that event on the event system, which is resolved from the
 * Zenject project container on first use.
 */
using AlphaECS;
using Zenject;

public class PublishState : StateMachineAction
{
    private IEventSystem eventSystem;

    protected IEventSystem EventSystem
    {
        get
        {
            if (eventSystem == null)
            {
                eventSystem = ProjectContext.Instance.Container.Resolve<IEventSystem>();
            }
            return eventSystem;
        }
    }

    public override void Execute(StateMachineActionObject smao)
    {
        base.Execute(smao);

        AnimatorStateEvent animatorStateEvent = new AnimatorStateEvent(smao.Animator, smao.PathHash, smao.StateInfo, smao.LayerIndex, smao.State);
        EventSystem.Publish(animatorStateEvent);
    }
}
