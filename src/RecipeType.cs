/// <summary>
/// Recipe kinds; None and Any follow the five recipes, at 5 and 6.
/// </summary>
public enum RecipeType
{
	Pasta,
	Pizza,
	Salad,
	Sandwich,
	Wok,
	None,
	Any
}
