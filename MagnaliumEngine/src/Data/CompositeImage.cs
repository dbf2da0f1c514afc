using System.Collections.Generic;
using System.Linq;

namespace MagnaliumEngine.Data;

/// <summary>
/// Layers to flatten into one picture, bottom first.
/// </summary>
public class CompositeImage
{
    public CompositeImage(IEnumerable<CompositeImageLayer> layers) => Layers = layers.ToArray();

    public IReadOnlyList<CompositeImageLayer> Layers { get; private set; }
}
