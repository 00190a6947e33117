/*
 * Remote API function names held as string constants, grouped as account, interactables,
 * scenarios, templates, creation data, models, list queries and files. Several values differ in
 * wording from their constant names.
 */
using UnityEngine;

namespace Echo.Shared.Api {
    public static class ApiFunctionNames {
        public const string AUTHENTICATE = "Authenticate";
        /// <summary>
        /// The value reads NewCustomerAccount, so searching by the constant's words will not find
        /// it.
        /// </summary>
        public const string CREATE_CUSTOMER = "NewCustomerAccount";
        public const string UPDATE_USER_LANGUAGE = "UpdateUserLanguage";
        /// <summary>
        /// The constant says UPDATE, but the value is UploadOrganizationContent.
        /// </summary>
        public const string UPDATE_ORGANIZATION_CONTENT = "UploadOrganizationContent";

        public const string INTERACTABLE_UPLOAD = "UploadInteractable";
        public const string INTERACTABLE_GROUP_UPLOAD = "UploadInteractableGroup";
        public const string DELETE_INTERACTABLE_GROUP = "DeleteInteractableGroup";

        public const string INTERACTABLE_CREATE_DATA_UPLOAD = "UploadInteractableCreateData";

        public const string SCENARIO_UPLOAD = "UploadScenario";
        public const string DELETE_SCENARIO = "DeleteScenario";
        public const string PUBLISH_SCENARIO = "PublishScenario";
        /// <summary>
        /// Spelled UnPublishScenario with an inner capital P; keep this casing exact.
        /// </summary>
        public const string UNPUBLISH_SCENARIO = "UnPublishScenario";

        public const string SCENARIO_TEMPLATE_UPLOAD = "UploadScenarioTemplate";
        public const string DELETE_SCENARIO_TEMPLATE = "DeleteScenarioTemplate";

        public const string SCENARIO_CREATION_DATA_UPLOAD = "UploadScenarioCreationData";
        public const string DELETE_SCENARIO_CREATION_DATA = "DeleteScenarioCreationData";

        public const string MODEL_UPLOAD = "UploadModel";

        /// <summary>
        /// Every list query value starts with Get and follows its constant name, except
        /// GET_SCENARIO_CREATION_DATA.
        /// </summary>
        public const string GET_INTERACTABLE_LIST = "GetInteractableList";
        public const string GET_SCENARIO_LIST = "GetScenarioList";
        public const string GET_SCENARIO_TEMPLATE_LIST = "GetScenarioTemplateList";
        /// <summary>
        /// The value ends in List, though the constant name does not.
        /// </summary>
        public const string GET_SCENARIO_CREATION_DATA = "GetScenarioCreationDataList";
        public const string GET_PUBLISHED_SCENARIO_LIST = "GetPublishedScenarioList"; 
        public const string GET_INTERACTABLE_GROUP_LIST = "GetInteractableGroupList";
        public const string GET_INTERACTABLE_CREATE_DATA_LIST = "GetInteractableCreateDataList";
        public const string GET_MODEL_LIST = "GetModelList";

        public const string FILE_UPLOAD = "UploadFile";
        public const string DELETE_FILE = "DeleteFile";
        public const string GET_FILE_LIST = "GetFileList";
    }
}
