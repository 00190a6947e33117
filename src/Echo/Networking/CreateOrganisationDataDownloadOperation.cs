namespace Echo.Networking
{
    public class CreateOrganisationDataDownloadOperation : OrganisationDataDownloadOperation
    {
        public CreateOrganisationDataDownloadOperation(UserInOrganization user) : base(user)
        {
        }

        /// <summary>
        /// Seven sub-operations keyed by their localized names, so the names must all differ.
        /// </summary>
        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), DownloadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), DownloadScenarios);
            AddSubOperation(GetLocalizedString(SCENARIO_CREATION_DATA_OPERATION_KEY), DownloadScenarioCreationData);
            AddSubOperation(GetLocalizedString(TEMPLATE_OPERATION_KEY), DownloadTemplates);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), DownloadInteractableData);
            AddSubOperation(GetLocalizedString(INTERACTABLE_GROUP_OPERATION_KEY), DownloadInteractableGroups);
            AddSubOperation(GetLocalizedString(INTERACTABLE_CREATE_DATA_OPERATION_KEY), DownloadInteractableCreateData);
        }
    }
}
