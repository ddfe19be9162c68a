/// <summary>
/// True when bit number step, or stage, is set in state's integer value.
/// </summary>
public static class StepStageExtensions {
    public static bool Contains(this Step state, Step step) {
        return ((int)state == ((int)state | (1 << (int)step)));
    }

    public static bool Contains(this Stage state, Stage stage) {
        return ((int)state == ((int)state | (1 << (int)stage)));
    }
}
