namespace VoidKingdoms.Game
{
    /// <summary>
    /// A tile feature where units enter a world; a world's spawn point is one.
    /// </summary>
    public class Portal : TileFeature
    {
    }
}
