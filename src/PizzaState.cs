/// <summary>
/// Pizza stages in order, from Raw through baking to Done.
/// </summary>
public enum PizzaState
{
	Raw,
	KneadDough,
	AddedSauce,
	AddedCheese,
	GoIntoOven,
	Baked,
	Done
}
