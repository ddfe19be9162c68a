// Stand-in for AlphaECS's IEventSystem and EventSystem: a message published under its type
// reaches every subscriber of OnEvent<T> for that type, in subscription order.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace AlphaECS
{
    public interface IEventSystem
    {
        void Publish<T>(T message);
        IObservable<T> OnEvent<T>();
    }

    public class EventSystem : IEventSystem
    {
        readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var subject)) ((Subject<T>)subject).OnNext(message);
        }

        public IObservable<T> OnEvent<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var subject)) subjects[typeof(T)] = subject = new Subject<T>();
            return (Subject<T>)subject;
        }
    }
}
