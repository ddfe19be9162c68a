/// <summary>
/// Stages 1 to 5 plus Any; Stage1 is zero.
/// </summary>
public enum Stage
{
	Stage1,
	Stage2,
	Stage3,
	Stage4,
	Stage5,
	Any
}
