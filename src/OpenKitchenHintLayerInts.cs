/// <summary>
/// Animator layer indices: BaseLayer defaults to 0, hint is 1 and preview is 2.
/// </summary>
public static class OpenKitchenHintLayerInts
{
    public static int BaseLayer;
    public static int HintLayer = 1;
    public static int PreviewLayer = 2;
}
