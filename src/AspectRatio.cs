/// <summary>
/// Screen shapes the layout adapts to; Res5Digit is the long phone screen, about 19.5:9. Devices
/// reports a 1:1 screen as Square; Custom1to1 is named by the layout but never measured.
/// </summary>
public enum AspectRatio
{
    Square,
    Custom1to1,
    iPad4to3,
    iPad3to2,
    Monitor16to10,
    Widescreen16to9,
    Res5Digit
}
