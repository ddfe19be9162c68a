/// <summary>
/// Animator commands name the states they play, e.g. Enabling plays the state "Enabling".
/// </summary>
public static class AnimatorCommandData
{
    public static string AsString(this AnimatorCommands value)
    {
        return value.ToString();
    }
}
