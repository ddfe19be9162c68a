/*
 * Holds the integer ids that Unity's Animator.StringToHash gives each name, so animator calls pass
 * an int instead of hashing a string each time; static initializers run once, in textual order,
 * when the class is first touched.
 */
using UnityEngine;

/// <summary>
/// Parameter and state name hashes shared by the game's animator controllers; each hash is the
/// member's own name, so a controller must use the same names.
/// </summary>
public static class AnimatorParameters
{
    /// <summary>
    /// The name itself, for ParameterRandomizer, which takes a parameter name.
    /// </summary>
    public static string RandomReactionString = "RandomReaction";

    /// <summary>
    /// Fields run in ordinal order of name, so BBQState sorts before Back because capitals come
    /// first; a new name keeps its place in that order.
    /// </summary>
    public static int Add = Animator.StringToHash("Add");
    public static int Afford = Animator.StringToHash("Afford");
    public static int Agree = Animator.StringToHash("Agree");
    public static int BBQState = Animator.StringToHash("BBQState");
    public static int Back = Animator.StringToHash("Back");
    public static int BlenderSpeed = Animator.StringToHash("BlenderSpeed");
    public static int BlenderWaveSpeed = Animator.StringToHash("BlenderWaveSpeed");
    public static int CannotAfford = Animator.StringToHash("CannotAfford");
    public static int CatchFood = Animator.StringToHash("CatchFood");
    public static int Confirming = Animator.StringToHash("Confirming");
    public static int CurrentAffectionLevel = Animator.StringToHash("CurrentAffectionLevel");
    public static int Drag = Animator.StringToHash("Drag");
    public static int Eat = Animator.StringToHash("Eat");
    public static int FallOilRatio = Animator.StringToHash("FallOilRatio");
    public static int FollowFood = Animator.StringToHash("FollowFood");
    public static int HasAdded = Animator.StringToHash("HasAdded");
    public static int HasUnlocked = Animator.StringToHash("HasUnlocked");
    /// <summary>
    /// A state hash here is of the bare name, so it can't equal the full-path hash
    /// AnimatorExtensions.State returns, which includes the layer the way CharacterPortraitStates
    /// adds "Base Layer.".
    /// </summary>
    public static int HeightAnimation = Animator.StringToHash("HeightAnimation");
    public static int Intensity = Animator.StringToHash("Intensity");
    public static int IsConfirming = Animator.StringToHash("IsConfirming");
    public static int IsHinting = Animator.StringToHash("IsHinting");
    public static int IsMoving = Animator.StringToHash("IsMoving");
    public static int IsNotified = Animator.StringToHash("IsNotified");
    public static int IsOn = Animator.StringToHash("IsOn");
    public static int IsOpen = Animator.StringToHash("IsOpen");
    /// <summary>
    /// AnimatorExtensions.Select and Deselect write this hash with SetBool, true and false.
    /// </summary>
    public static int IsSelected = Animator.StringToHash("IsSelected");
    public static int IsStirFry = Animator.StringToHash("IsStirFry");
    public static int Knocking = Animator.StringToHash("Knocking");
    public static int Melt = Animator.StringToHash("Melt");
    public static int MeltCheese = Animator.StringToHash("MeltCheese");
    public static int Mouth = Animator.StringToHash("Mouth");
    public static int MovementDirection = Animator.StringToHash("MovementDirection");
    public static int NeckX = Animator.StringToHash("NeckX");
    public static int NeckY = Animator.StringToHash("NeckY");
    public static int Oil = Animator.StringToHash("Oil");
    public static int Ordered = Animator.StringToHash("Ordered");
    public static int Pay = Animator.StringToHash("Pay");
    public static int PepperLevel = Animator.StringToHash("PepperLevel");
    /// <summary>
    /// Built from RandomReactionString, so the name ParameterRandomizer gets and this hash can't
    /// drift apart; the string sits above this line because initializers run in textual order, and
    /// placed below it would still be unset here.
    /// </summary>
    public static int RandomReaction = Animator.StringToHash(RandomReactionString);
    public static int ReactionToSelection = Animator.StringToHash("ReactionToSelection");
    public static int Replace = Animator.StringToHash("Replace");
    public static int SaltyLevel = Animator.StringToHash("SaltyLevel");
    public static int SeatPosition = Animator.StringToHash("SeatPosition");
    public static int Sitting = Animator.StringToHash("Sitting");
    public static int SourLevel = Animator.StringToHash("SourLevel");
    public static int Spawn = Animator.StringToHash("Spawn");
    public static int SpicyLevel = Animator.StringToHash("SpicyLevel");
    public static int Stars = Animator.StringToHash("Stars");
    public static int Swallow = Animator.StringToHash("Swallow");
    public static int TotalAffectionLevel = Animator.StringToHash("TotalAffectionLevel");
    public static int WaitingForOrder = Animator.StringToHash("WaitingForOrder");
    public static int Walking = Animator.StringToHash("Walking");
    public static int WatchingFridge = Animator.StringToHash("WatchingFridge");
    /// <summary>
    /// X and Y hash the one-letter names as they stand; AnimatorExtensions.HasParameter can check
    /// that a controller declares them before they are set.
    /// </summary>
    public static int X = Animator.StringToHash("X");
    public static int Y = Animator.StringToHash("Y");
}
