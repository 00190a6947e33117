using System;
using System.Collections;
using Echo.Scenario;
using Echo.Shared.Api;
using UnityEngine;

namespace Echo.Networking
{
    /// <summary>
    /// Downloads the organisation's lists (models, scenarios, templates, interactables) into the
    /// app's systems, one sub-operation each. A request that fails, or a system that is missing,
    /// fails the operation.
    /// </summary>
    public abstract class OrganisationDataDownloadOperation : OperationBase
    {
        private const string OPERATION_NAME_KEY = "echo_operation_data"; // Organisation data
        protected const string MODEL_OPERATION_KEY = "echo_operation_data_models"; // Models
        protected const string SCENARIO_OPERATION_KEY = "echo_operation_data_scenarios"; // Scenarios
        protected const string SCENARIO_CREATION_DATA_OPERATION_KEY = "echo_operation_data_scenariocreationdata"; // Scenario creation data
        protected const string TEMPLATE_OPERATION_KEY = "echo_operation_data_templates"; // Templates
        protected const string INTERACTABLE_DATA_OPERATION_KEY = "echo_operation_data_interactables"; // Interactables
        protected const string INTERACTABLE_GROUP_OPERATION_KEY = "echo_operation_data_interactablegroups"; // Interactable groups
        protected const string INTERACTABLE_CREATE_DATA_OPERATION_KEY = "echo_operation_data_interactablecreatedata"; // Interactable creation data

        private const string MODEL_ERROR_KEY = "echo_operation_data_models_error"; // Failed to download models
        private const string SCENARIO_ERROR_KEY = "echo_operation_data_scenarios_error"; // Failed to download scenarios
        private const string SCENARIO_CREATION_DATA_ERROR_KEY = "echo_operation_data_scenariocreationdata_error"; // Failed to download scenario creation data
        private const string TEMPLATE_ERROR_KEY = "echo_operation_data_templates_error"; // Failed to download templates
        private const string INTERACTABLE_DATA_ERROR_KEY = "echo_operation_data_interactables_error"; // Failed to download interactables
        private const string INTERACTABLE_GROUP_ERROR_KEY = "echo_operation_data_interactablegroups_error"; // Failed to download interactable groups
        private const string INTERACTABLE_CREATE_DATA_ERROR_KEY = "echo_operation_data_interactablecreatedata_error"; // Failed to download interactable creation data

        public override string OperationName => GetLocalizedString(OPERATION_NAME_KEY);

        protected OrganisationDataDownloadOperation(UserInOrganization user) : base(user)
        {
        }

        protected void DownloadModels()
        {
            var models = EchoApp.GetSharedSystem<ModelSystem>();
            Download<ModelData[]>(models, callback => models.DownloadRoutine(_user, callback), MODEL_ERROR_KEY);
        }

        /// <summary>
        /// Every scenario of the organisation, drafts included.
        /// </summary>
        protected void DownloadScenarios()
        {
            var scenarios = EchoApp.GetSharedSystem<ScenarioSystem>();
            Download<ScenarioData[]>(scenarios, callback => scenarios.DownloadScenariosRoutine(_user, false, callback), SCENARIO_ERROR_KEY);
        }

        protected void DownloadScenarioCreationData()
        {
            var scenarios = EchoApp.GetSharedSystem<ScenarioSystem>();
            Download<ScenarioCreationData[]>(scenarios, callback => scenarios.DownloadCreationDataRoutine(_user, callback), SCENARIO_CREATION_DATA_ERROR_KEY);
        }

        protected void DownloadTemplates()
        {
            var scenarios = EchoApp.GetSharedSystem<ScenarioSystem>();
            Download<ScenarioData[]>(scenarios, callback => scenarios.DownloadTemplatesRoutine(_user, callback), TEMPLATE_ERROR_KEY);
        }

        protected void DownloadInteractableData()
        {
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();
            Download<InteractableData[]>(interactables, callback => interactables.DownloadRoutine(_user, callback), INTERACTABLE_DATA_ERROR_KEY);
        }

        protected void DownloadInteractableGroups()
        {
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();
            Download<InteractableGroup[]>(interactables, callback => interactables.DownloadGroupsRoutine(_user, callback), INTERACTABLE_GROUP_ERROR_KEY);
        }

        protected void DownloadInteractableCreateData()
        {
            var interactables = EchoApp.GetSharedSystem<InteractableSystem>();
            Download<InteractableCreateData[]>(interactables, callback => interactables.DownloadCreateDataRoutine(_user, callback), INTERACTABLE_CREATE_DATA_ERROR_KEY);
        }

        private void Download<T>(EchoSystem system, Func<Action<DataRequestResult<T>>, IEnumerator> routine, string errorKey)
        {
            if (system == null)
            {
                OnFailed(GetLocalizedString(errorKey));
                return;
            }

            system.StartCoroutine(DownloadRoutine(routine, errorKey));
        }

        /// <summary>
        /// A routine that ends with an error result, or without any result, counts as failed.
        /// </summary>
        private IEnumerator DownloadRoutine<T>(Func<Action<DataRequestResult<T>>, IEnumerator> routine, string errorKey)
        {
            DataRequestResult<T>? result = null;
            yield return routine(value => result = value);

            if (result.HasValue && result.Value.success)
            {
                OnSuccess();
            }
            else
            {
                OnFailed(GetLocalizedString(errorKey));
            }
        }
    }
}
