// Stand-in for UniRx's ReactiveCommand: a stream of Unit that Execute feeds while CanExecute holds.
using System;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveCommand : IObservable<Unit>
    {
        readonly Subject<Unit> executed = new Subject<Unit>();

        public ReactiveProperty<bool> CanExecute { get; } = new ReactiveProperty<bool>(true);

        public void Execute()
        {
            if (CanExecute.Value)
                executed.OnNext(default);
        }

        public IDisposable Subscribe(IObserver<Unit> observer) => executed.Subscribe(observer);
    }
}
