/*
 * Base for timed parameter actions. It holds the elapsed action time and by default reports never
 * finished, delayed or canceled, which subclasses override.
 */
namespace Echo.Scenario
{
    public class ParameterAction
    {
        public float currentActionTime;

        public virtual bool IsFinished => false;
        public virtual bool IsDelayed => false;
        public virtual bool IsCanceled => false;
    }
}
