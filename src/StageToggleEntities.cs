/*
 * Groups entities that carry a StageToggle and finds toggles by a slash-separated path. The last
 * segment is matched against the toggle's own name and each earlier segment against an ancestor's
 * name, with "(Clone)" removed and whitespace trimmed. GetStageToggle searches the current
 * members, while GetStageToggleAsync filters entities as they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlphaECS;
using UniRx;

public class StageToggleEntities : Group
{
    public override void Initialize(IEventSystem eventSystem, IPoolManager poolManager)
    {
        Components = new HashSet<Type>
        {
            typeof(StageToggle)
        };

        base.Initialize(eventSystem, poolManager);
    }

    public StageToggle GetStageToggle(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;

        // Reversed so that index 0 is the toggle itself and index i is compared with GetParent(i).
        // For "A/B/C", C is the toggle, B is its first parent and A its second.
        var splitNames = name.Split('/').Reverse().ToList();

        var toggles = Entities.Select(e => e.GetComponent<StageToggle>())
            .Where(st => st.name.Replace("(Clone)", string.Empty).Trim().Equals(splitNames.First()));

        for (int i = 1; i < splitNames.Count; i++)
        {
            // The copy gives each deferred Where its own level; sharing the loop variable would
            // make every filter use the final value.
            var index = i;
            toggles = toggles.Where(x => x.GetParent(index) != null &&
                                         x.GetParent(index).name.Replace("(Clone)",string.Empty).Trim().Equals(splitNames[index]));
        }

        // Returns null when nothing matches; with several matches, the first in Entities order
        // wins.
        return toggles.FirstOrDefault();
    }

    public IObservable<StageToggle> GetStageToggleAsync(string name, bool firstOrDefault = true)
    {
        // An empty name yields null rather than an observable, so callers must check before
        // subscribing.
        if (string.IsNullOrEmpty(name)) return null;

        var splitNames = name.Split('/').Reverse().ToList();

        var entityObservable = OnAdd()
            .Select(e => e.GetComponent<StageToggle>())
            .Where(st => st != null)
            .Where(st => st.name.Replace("(Clone)", string.Empty).Trim().Equals(splitNames[0]));

        // A single-segment name skips the ancestor check.
        var childName = splitNames.Count > 1 ? splitNames[1] : string.Empty;
        if (!string.IsNullOrEmpty(childName))
        {
            var observable = entityObservable.Where(st1 =>
            {
                var matchesAllParents = true;
                for (int i = 1; i < splitNames.Count; i++)
                {
                    if (st1.GetParent(i) != null &&
                        st1.GetParent(i).name.Replace("(Clone)", string.Empty).Trim().Equals(splitNames[i])) continue;
                    matchesAllParents = false;
                    break;
                }

                return matchesAllParents;
            });
            // With firstOrDefault, the stream emits one toggle and completes; otherwise it emits
            // every matching addition.
            return firstOrDefault ? observable.FirstOrDefault() : observable;
        }

        return firstOrDefault ? entityObservable.FirstOrDefault() : entityObservable;
    }
}
