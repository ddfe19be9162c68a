/*
 * Precomputes Animator full-path state hashes from "Layer.State" strings, so call sites can
 * compare them against a state's fullPathHash without hashing strings themselves.
 */
using UnityEngine;

public static class CharacterStates
{
    /// <summary>
    /// These are Base Layer states. The prefix comes from CharacterLayers, so renaming a layer
    /// there changes every hash built from it.
    /// </summary>
    public static int Follow = Animator.StringToHash(CharacterLayers.BaseLayer + ".Follow");
    public static int Sit = Animator.StringToHash(CharacterLayers.BaseLayer + ".Sit");
    public static int SitIdle = Animator.StringToHash(CharacterLayers.BaseLayer + ".SitIdle");
    public static int Stand = Animator.StringToHash(CharacterLayers.BaseLayer + ".Stand");

    public static int None = Animator.StringToHash(CharacterLayers.Body + ".None");

    /// <summary>
    /// Eat and AfterMeal are sub-state machines, so these paths have three parts, such as
    /// Body.Eat.Catch.
    /// </summary>
    public static int Catch = Animator.StringToHash(CharacterLayers.Body + ".Eat.Catch");
    public static int Swallow = Animator.StringToHash(CharacterLayers.Body + ".Eat.Swallow");
    public static int EatBlend = Animator.StringToHash(CharacterLayers.Body + ".Eat.EatBlendTree");
    public static int RandomReactions = Animator.StringToHash(CharacterLayers.Body + ".RandomReactions");
    public static int Pay = Animator.StringToHash(CharacterLayers.Body + ".AfterMeal.Pay");
    public static int Knock = Animator.StringToHash(CharacterLayers.Body + ".Knock");
    public static int ChooseIngredients = Animator.StringToHash(CharacterLayers.Body + ".ChooseIngredients");

    public static int Walk = Animator.StringToHash(CharacterLayers.Movement + ".Walk");
}
