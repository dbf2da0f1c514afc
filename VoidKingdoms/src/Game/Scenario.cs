using System;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// A scenario configures a <see cref="IScenarioHost"/>. A scenario should fetch all datablocks that it needs from a specified <see cref="DatablockCollection"/>.
    /// <para>When the host has fetched the necessary datablocks, it calls the <see cref="Activate(IScenarioHost)"/> method.</para>
    /// </summary>
    public class Scenario
    {
        public Scenario(string name, DatablockCollection datablockCollection)
        {
            this.name = name;
            this.datablockCollection = datablockCollection;
        }

        private string name;
        public string Name { get => name; set => name = value; }

        private DatablockCollection datablockCollection;
        public DatablockCollection DatablockCollection => datablockCollection;

        public event Action<IScenarioHost> Activated;

        /// <summary>
        /// Fetches a datablock with the given name from the appropriate collection.
        /// </summary>
        /// <typeparam name="T">The type of datablock expected to be returned.</typeparam>
        /// <param name="datablockName">The datablock name to fetch.</param>
        /// <returns>The fetched datablock. An exception is thrown if it could not be found.</returns>
        /// <exception cref="ScenarioException">Thrown when the datablock could not be fetched from the collection.</exception>
        public T FetchDatablock<T>(string datablockName) where T : Datablock
        {
            var result = datablockCollection.Fetch<T>(datablockName);
            // A missing datablock ends activation with ScenarioException rather than a null that
            // would fail later.
            if (result == null)
            {
                throw new ScenarioException($"Could not load datablock '{datablockName}' of type '{typeof(T).Name}' for scenario '{Name}'.");
            }

            return result;
        }

        /// <summary>
        /// Configures the given host for this Scenario, once all datablocks have been loaded.
        /// </summary>
        /// <param name="scenarioHost">The scenario host to configure.</param>
        public void Activate(IScenarioHost scenarioHost)
        {
            // Subclass setup runs before the Activated subscribers, so they see a host that is
            // already configured.
            OnActivate(scenarioHost);
            Activated?.Invoke(scenarioHost);
        }

        protected virtual void OnActivate(IScenarioHost scenarioHost)
        {
        }
    }
}
