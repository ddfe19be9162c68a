/*
 * Creates an instance of the type named by EventName and publishes it on the event system, which
 * is resolved on first use.
 */
using System;
using AlphaECS;
using Zenject;

public class PublishEvent : StateMachineAction
{
    private IEventSystem eventSystem;
	public string EventName = string.Empty;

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
		// EventName must resolve through Type.GetType to a type with a parameterless constructor,
		// or CreateInstance throws.
		Type t = Type.GetType(EventName);
		var e = Activator.CreateInstance(t);
        EventSystem.Publish(e);
    }
}
