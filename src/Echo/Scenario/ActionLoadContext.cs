namespace Echo.Scenario
{
    /// <summary>
    /// Records whether an action load came from a user or from the scenario, and which actor owns
    /// it.
    /// </summary>
    public struct ActionLoadContext
    {
        public bool isUserAction;
        public int ownerActorNumber;

        public static ActionLoadContext UserAction(int ownerActorNumber)
        {
            return new ActionLoadContext
            {
                isUserAction = true,
                ownerActorNumber = ownerActorNumber
            };
        }
        
        public static ActionLoadContext ScenarioAction(int ownerActorNumber)
        {
            return new ActionLoadContext
            {
                isUserAction = false,
                ownerActorNumber = ownerActorNumber
            };
        }
    }
}
