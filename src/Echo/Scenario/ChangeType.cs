namespace Echo.Scenario {
    /// <summary>
    /// Two groups: *_VALUE members take 0 to 6, *_ACTION members start at 7.
    /// </summary>
    public enum ChangeType {
        INITIALIZATION_VALUE,
        SCENARIO_VALUE,
        USER_VALUE,
        INTERPOLATION_VALUE,
        LOCAL_VALUE,
        /// <summary>
        /// A value set by a condition action; LOCAL_CONDITION_VALUE when the action runs locally
        /// (a received or user-triggered action), so it is not sent on.
        /// </summary>
        CONDITION_VALUE,
        LOCAL_CONDITION_VALUE,

        SCENARIO_ACTION,
        CONDITION_ACTION,
        USER_ACTION,
        FALLBACK_ACTION
    }
}
