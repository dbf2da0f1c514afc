namespace MagnaliumEngine.Data;

/// <summary>
/// A colour as hue, saturation and lightness in text, each 0 to 1, as a form sends them.
/// </summary>
public class ColorHsl
{
    public string H { get; set; }
    public string S { get; set; }
    public string L { get; set; }
}
