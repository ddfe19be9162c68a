/// <summary>
/// Wok dish stages in order, from Raw to AddedCondiments.
/// </summary>
public enum WokState
{
	Raw,
	AddedIngredients,
	AddedCurry,
	MoveToPlate,
	AddedRice,
	AddedCondiments
}
