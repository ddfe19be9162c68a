/// <summary>
/// Layer names of the food menu's animator, prepended to state names to form full state paths.
/// </summary>
public static class FoodMenuLayerStrings
{
    public static string BaseLayer = "Base Layer";
}
