/*
 * Wraps a tweener in a promise that resolves on completion. Setting OnComplete replaces any
 * earlier completion callback on that tweener.
 */
using uPromise;
using DG.Tweening;

public static class TweenerSequenceExtensions {
    public static Promise Promise(this Tweener tweener) {
        var def = new Deferred();
        tweener
            .OnComplete(() => {
                if (def.State == DeferredState.Idle) {
                    def.Resolve();
                }
            });

        return def.Promise;
    }
}
