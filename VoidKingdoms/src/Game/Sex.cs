namespace VoidKingdoms.Game
{
    /// <summary>
    /// Written as one byte. Both marks an avatar option that suits either sex.
    /// </summary>
    public enum Sex : byte
    {
        None,
        Male,
        Female,
        Both,
    }
}
