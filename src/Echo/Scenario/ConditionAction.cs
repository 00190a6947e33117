/*
 * Runtime state of an action that runs from a relation's condition: delay and action time are
 * counted against its ConditionActionData.
 */
namespace Echo.Scenario
{
    public class ConditionAction : ParameterAction
    {
        public ConditionActionData data;
        public int ownerActorNumber;
        public bool isLocal;
        public float currentDelayTime;

        public override bool IsCanceled => false;
        /// <summary>
        /// With duration 2, IsFinished turns true once currentActionTime reaches 2. With delay 0,
        /// IsDelayed is false from the start, since 0 &lt; 0 fails. The action never reports
        /// canceled.
        /// </summary>
        public override bool IsFinished => currentActionTime >= data.duration;
        public override bool IsDelayed => currentDelayTime < data.delay;
        
        public override string ToString()
        {
            return string.Format("data:{0}, currentActionTime:{1}, IsFinished:{2}", data, currentActionTime, IsFinished);
        }
    }
}
