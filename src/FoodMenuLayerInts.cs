/// <summary>
/// Layer indexes of the food menu's animator; BaseLayer defaults to 0.
/// </summary>
public static class FoodMenuLayerInts
{
    public static int BaseLayer;
}
