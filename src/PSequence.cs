/*
 * Starts promise chains with a no-op promise from PromiseFactory, run after an optional delay in
 * seconds.
 */
using UnityEngine;
using uPromise;

public static class PSequence {
    public static Promise New(float delay = 0f) {
        return ImmediatePromise(delay);
    }

    public static Promise ImmediatePromise(float delay = 0f) {
        return PromiseFactory.StartNew(() => { }, delay);
    }
}
