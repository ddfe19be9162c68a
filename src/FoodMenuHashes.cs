using UnityEngine;

/// <summary>
/// Full-path hashes of the food menu's states on its base layer.
/// </summary>
public static class FoodMenuHashes
{
    public static int Opening = Animator.StringToHash(FoodMenuLayerStrings.BaseLayer + ".Opening");
    public static int Closing = Animator.StringToHash(FoodMenuLayerStrings.BaseLayer + ".Closing");
    public static int IdleClosed = Animator.StringToHash(FoodMenuLayerStrings.BaseLayer + ".IdleClosed");
    public static int NotInteractable = Animator.StringToHash(FoodMenuLayerStrings.BaseLayer + "." + AnimatorCommands.NotInteractable.AsString());
}
