/*
 * Whether parameter progress follows a duration or a speed, matching RawActionData's two fields.
 */
namespace Echo
{
    public enum ParameterProgressType {
        DURATION_BASED,
        SPEED_BASED
    }
}
