/// <summary>
/// Steps 1 to 4, with None at zero and Any last.
/// </summary>
public enum Step
{
	None,
	Step1,
	Step2,
	Step3,
	Step4,
	Any
}
