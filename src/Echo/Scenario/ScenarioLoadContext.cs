namespace Echo.Scenario
{
    /// <summary>
    /// A default instance has _isLoaded false, so every check below returns false until the
    /// constructor has run.
    /// </summary>
    public readonly struct ScenarioLoadContext
    {
        private readonly int _playerCount;
        private readonly bool _isLoaded;
        private readonly ScenarioPlayMode _mode;

        public ScenarioLoadContext(int playerCount, ScenarioPlayMode mode)
        {
            _playerCount = playerCount;
            _isLoaded = true;
            _mode = mode;
        }

        public bool AllowsForEvaluationOf(ChangeType type)
        {
            if (!_isLoaded)
            {
                return false;
            }

            // In single-player sessions user changes are never evaluated here.
            if (IsLoadedAsSinglePlayerSession && type == ChangeType.USER_VALUE)
            {
                return false;
            }

            return ParameterUtility.IsEvaluatableChange(type);
        }

        public bool IsLoadedAsSinglePlayerSession
        {
            get
            {
                if (!_isLoaded)
                {
                    return false;
                }

                return _mode switch
                {
                    ScenarioPlayMode.GROUP => _playerCount < 2,
                    ScenarioPlayMode.INDIVIDUAL => true,
                    _ => false
                };
            }
        }

        /// <summary>
        /// Zero players means the guide runs the scenario alone and acts as player.
        /// </summary>
        public bool IsLoadedWithoutExplores => _isLoaded && _playerCount == 0;

        public ParameterController ParameterController => IsLoadedWithoutExplores ? ParameterController.GUIDE_PLAYER : ParameterController.GUIDE;
    }
}
