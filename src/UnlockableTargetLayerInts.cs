/// <summary>
/// Layer indices for the unlockable target Animator: base 0, hint 1, preview 2.
/// </summary>
public static class UnlockableTargetLayerInts
{
    public static int BaseLayer;
    public static int HintLayer = 1;
    public static int PreviewLayer = 2;
}
