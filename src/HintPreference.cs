/*
 * Asset wrapping one Hint, which ties a recipe, step and stage to a camera target tag and a
 * reactive enabler preference.
 */
using System;
using UniRx;
using UnityEngine;
using SubjectNerd.Utilities;


[CreateAssetMenu(menuName = "HintPreference")]
public class HintPreference : ScriptableObject
{
    public Hint Hint;
}

[Serializable]
public class Hint
{
    public RecipeType Recipe;
    public Step Step;
    public Stage Stage;
    public CameraTargetTag Target;
    public EnablerPreferenceReactiveProperty EnablerPreference;
}
