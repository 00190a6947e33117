/*
 * Which side controls a parameter; UNDETIRMINED comes first, so it is the default.
 */
namespace Echo.Scenario {
    public enum ParameterController
    {
        UNDETIRMINED,
        GUIDE,
        GUIDE_PLAYER,
        EXPLORE
    }
}
