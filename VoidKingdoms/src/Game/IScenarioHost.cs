namespace VoidKingdoms.Game
{
    /// <summary>
    /// Whatever a scenario configures once its datablocks are loaded.
    /// </summary>
    public interface IScenarioHost
    {
    }
}
