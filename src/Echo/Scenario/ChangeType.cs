namespace Echo.Scenario {
    /// <summary>
    /// Two groups: *_VALUE members take 0 to 4, *_ACTION members start at 5.
    /// </summary>
    public enum ChangeType {
        INITIALIZATION_VALUE,
        SCENARIO_VALUE,
        USER_VALUE,
        INTERPOLATION_VALUE,
        LOCAL_VALUE,

        SCENARIO_ACTION,
        CONDITION_ACTION,
        USER_ACTION,
        FALLBACK_ACTION
    }
}
