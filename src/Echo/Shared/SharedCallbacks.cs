using System;
using Echo.Scenario;

namespace Echo.Shared
{
    /// <summary>
    /// Passes the app's platform and scenario providers on to scenario content, which cannot
    /// reference them directly: a platform provider's content load raises ScenarioLoaded, a
    /// scenario provider raises ScenarioDataProvided when added and ScenarioEvaluated after each
    /// evaluation.
    /// </summary>
    public static class SharedCallbacks
    {
        public static event Action<IPlatformDataProvider> ScenarioLoaded;
        public static event Action<IScenarioDataProvider> ScenarioDataProvided;
        public static event Action<IScenarioDataProvider, SimulationType> ScenarioEvaluated;

        public static void AddCallbackProvider(IPlatformDataProvider provider)
        {
            provider.ContentLoaded += () => ScenarioLoaded?.Invoke(provider);
        }

        /// <summary>
        /// Only listeners already subscribed hear ScenarioDataProvided; scenario content subscribes
        /// in Awake, before the synchronizer that adds itself here is made.
        /// </summary>
        public static void AddCallbackProvider(IScenarioDataProvider provider)
        {
            provider.ScenarioEvaluated += type => ScenarioEvaluated?.Invoke(provider, type);
            ScenarioDataProvided?.Invoke(provider);
        }
    }
}
