/*
 * Resolves layer indices and layer masks from layer names once, in static initializers, and holds
 * the shared food layer names. Layers also lists every possible layer index, 0 to 31.
 */
using UnityEngine;

public class LayerUtilities 
{
    /// <summary>
    /// NameToLayer returns -1 for a name not defined in the project's layer settings.
    /// </summary>
    public static int UILayer = LayerMask.NameToLayer("UI");
    public static int SpriteLayer = LayerMask.NameToLayer("Sprite");
    public static int DecorationLayer = LayerMask.NameToLayer("Decoration");
    public static int DefaultLayer = LayerMask.NameToLayer("Default");
    public static int IgnorePhysicsLayer = LayerMask.NameToLayer("IgnorePhysics");
    public static int IgnoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
    public static int SauceLayer = LayerMask.NameToLayer("Sauce");
    public static int WorldUILayer = LayerMask.NameToLayer("WorldUI");
    /// <summary>
    /// The food indices read Layers' string fields. Those are set by Layers' own static initializer
    /// before their first access.
    /// </summary>
    public static int FoodLayer = LayerMask.NameToLayer(Layers.Food);
    public static int FoodLayer00 = LayerMask.NameToLayer(Layers.Food00);
    public static int FoodLayer01 = LayerMask.NameToLayer(Layers.Food01);
    public static int FoodLayerBase = LayerMask.NameToLayer(Layers.FoodBase);
    public static int KitchenLayer = LayerMask.NameToLayer("Kitchenware");
    public static int InputAnchorLayer = LayerMask.NameToLayer("InputAnchor");

	/// <summary>
	/// One bit per food layer: if the layers were 8, 9, 10 and 11, the mask is 3840. The next mask
	/// drops the base bit, and since &lt;&lt; binds tighter than |, it needs no parentheses.
	/// </summary>
	public static int CombinedFoodLayer = ((1 << FoodLayer) | (1 << FoodLayer00) | (1 << FoodLayer01) | (1 << FoodLayerBase));
	public static int CombinedFoodLayerWithoutBase = 1 << FoodLayer | 1 << FoodLayer00 | 1 << FoodLayer01;
}

public class LayerMaskUtilities
{
    /// <summary>
    /// GetMask sets one bit for each named layer that exists.
    /// </summary>
    public static int SpongeMask = LayerMask.GetMask("Sprite", "Static");
    public static int TableclothMask = LayerMask.GetMask("Static", "Kitchenware");
    public static int KitchenwareMask = LayerMask.GetMask("Kitchenware");
    public static int WalkingAvoidanceMask = LayerMask.GetMask("Character", "NavMesh");
    public static int SpawnPastaMask = LayerMask.GetMask("Kitchenware");
    public static int SauceMask = LayerMask.GetMask("Sauce");
    public static int FoodMask = LayerMask.GetMask(Layers.Food, Layers.Food00, Layers.Food01, Layers.FoodBase);
}

public class Layers {
    public static string Food = "Food";
    public static string Food00 = "Food00";
    public static string Food01 = "Food01";
    public static string FoodBase = "FoodBase";
    public static int[] Integers = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 };
}
