namespace VoidKingdoms.Game
{
    /// <summary>
    /// The serialized sections of a world object, on the same bits as the GhostObjectBase flags.
    /// </summary>
    public enum WorldObjectFlags : uint
    {
        COMPONENT_ID = GhostObjectBase.WF_ID,
        ASSET_REFERENCE = GhostObjectBase.WF_TYPE,
        SPATIAL2D_TRANSFORM = GhostObjectBase.WF_POSITION,
        ATTACHED_BEHAVIOR = GhostObjectBase.WF_COMPONENTS,
    }
}
