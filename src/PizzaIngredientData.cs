
/// <summary>
/// Holds a food type together with its Data string.
/// </summary>
public struct PizzaIngredientData
{
    public FoodType Type;
    public string Data;

    public PizzaIngredientData(FoodType type, string data)
    {
        Type = type;
        Data = data;
    }
}
