namespace MagnaliumEngine.Data;

/// <summary>
/// Draws a composite image into encoded image bytes of the given size in pixels, with margins
/// around it.
/// </summary>
public interface ICompositeImageRenderer
{
    byte[] GetImageBytes(CompositeImage image, int size, int marginLeft, int marginTop, int marginRight, int marginBottom);
}
