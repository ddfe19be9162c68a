// Stand-in for UniRx's ReactiveCommand: a stream of Unit that Execute feeds while CanExecute holds.
using System;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveCommand : IObservable<Unit>
    {
        readonly Subject<Unit> executed = new Subject<Unit>();

        public ReactiveProperty<bool> CanExecute { get; } = new ReactiveProperty<bool>(true);

        public bool Execute()
        {
            if (!CanExecute.Value)
                return false;
            executed.OnNext(default);
            return true;
        }

        public IDisposable Subscribe(IObserver<Unit> observer) => executed.Subscribe(observer);
    }
}
