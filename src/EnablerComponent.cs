/*
 * Holds one reactive enabler preference marked with EditScriptable.
 */
using UnityEngine;
using UniRx;
using AlphaECS.Unity;
using SubjectNerd.Utilities;

public class EnablerComponent : ComponentBehaviour
{
    [EditScriptable]
    public EnablerPreferenceReactiveProperty Preference;
}
