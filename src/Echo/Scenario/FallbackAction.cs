/*
 * Action that is never delayed or canceled and is finished once currentActionTime reaches
 * data.duration.
 */
namespace Echo.Scenario
{
    public class FallbackAction : ParameterAction
    {
        public FallbackActionData data;
        public int ownerActorNumber;

        public override bool IsFinished => currentActionTime >= data.duration;
    }
}
