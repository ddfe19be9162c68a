/// <summary>
/// Layer index for the intro Animator; BaseLayer is never assigned, so it stays 0.
/// </summary>
public static class IntroLayerInts
{
    public static int BaseLayer;
}
