namespace Echo.Scenario
{
    /// <summary>
    /// A condition action that can be cancelled once; it cannot be reset afterwards.
    /// </summary>
    public class UserAction : ConditionAction
    {
        private bool _isCanceled;

        public override bool IsCanceled => _isCanceled;

        public void Cancel()
        {
            _isCanceled = true;
        }
    }
}
