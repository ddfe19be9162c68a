/*
 * Carries the EnablerPreferenceReactiveProperty given to the constructor in a public field, for
 * whoever handles the event.
 */
using AlphaECS;
using UniRx;
using UnityEngine;

public class EnablerPreferenceChangedEvent
{
    public EnablerPreferenceReactiveProperty Preference;

    public EnablerPreferenceChangedEvent(EnablerPreferenceReactiveProperty preference)
    {
        Preference = preference;
    }
}
