/// <summary>
/// Pasta cooking stages in enum order, from Raw to AddedCondiments.
/// </summary>
public enum PastaState
{
	Raw,
	AddedPastas,
	GoToDrainer,
	MoveToPlate,
	WaitForSauces,
	AddedSauces,
	AddedCondiments
}
