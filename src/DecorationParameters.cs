/// <summary>
/// Settings shared by the decoration systems.
/// </summary>
public static class DecorationParameters
{
    /// <summary>
    /// PlayerPrefs key of the flag set once the decoration panel has first popped up after a meal.
    /// </summary>
    public static string IsFirstEatingMeal = "IsFirstEatingMeal";

    /// <summary>
    /// Factor applied to a decoration prefab's own scale when it is instantiated.
    /// </summary>
    public static float Scale = 1f;
}
