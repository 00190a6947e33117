using UnityEngine;

namespace Echo.Scenario
{
    public class ParameterComponentComposite<T> : ParameterComponent<T>
        where T: ParameterInstance
    {
        [SerializeField]
        private ParameterComponent<T>[] _parameterComponents;

        protected virtual void Awake()
        {
            // Children get the serialized instance at Awake; SetInstance later replaces it for all
            // of them.
            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.SetInstance(Instance);
            }
        }

        private void OnValidate()
        {
            // Only at play time, where Instance is set; inspector edits then push the value to the
            // children unless explore users control it.
            if (!Application.isPlaying)
            {
                return;
            }
            if (Instance.Controller != ParameterController.EXPLORE)
            {
                OnChangeStateRequest();
            }
        }

        public override void SetInstance(ParameterInstance instance)
        {
            base.SetInstance(instance);

            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.SetInstance(instance);
            }
        }

        public override void OnChangeStateRequest()
        {
            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnChangeStateRequest();
            }
        }

        public override void OnPause()
        {
            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnPause();
            }
        }

        public override void OnContinue()
        {
            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnContinue();
            }
        }

        public override void OnStop()
        {
            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnStop();
            }
        }

        public override void OnLinkedToInstance(ParameterController controller)
        {
            // Base runs first so this object's constraints link before the children.
            base.OnLinkedToInstance(controller);

            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnLinkedToInstance(controller);
            }
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();

            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.OnBeforeUnlinkFromInstance();
            }
        }

        public override void ResetInstance()
        {
            base.ResetInstance();

            foreach (var parameterComponent in _parameterComponents)
            {
                parameterComponent.ResetInstance();
            }
        }
    }
}
