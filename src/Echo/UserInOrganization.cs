using System;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// A user of an organisation as the Authenticate API answers it: credentials, the organisation's
    /// storage, database and API settings, and its content settings.
    /// </summary>
    [Serializable]
    public class UserInOrganization
    {
        public string name;
        public string username;
        public string password;
        public string licensetype;
        public string language;
        public string organization;
        public string storage;
        public string database_name;
        public string database_user;
        public string database_password;
        public string api_url;
        public string api_subscription_key;
        public string blob_storage_url;
        public string blob_storage_sas_token;
        public OrganizationContent organization_content;

        public UserInOrganization()
        {
        }

        /// <summary>
        /// The organisation settings a guide shares with its room, as a participant receives them.
        /// </summary>
        public UserInOrganization(FileContentInfo fileContentInfo)
        {
            organization = fileContentInfo.organization;
            storage = fileContentInfo.fileStorageName;
            blob_storage_sas_token = fileContentInfo.fileStorageSasToken;
            licensetype = fileContentInfo.fileStorageEnvironment;
            blob_storage_url = fileContentInfo.fileStorageUrl;
            api_url = fileContentInfo.apiUrl;
            api_subscription_key = fileContentInfo.apiSubscriptionKey;
        }
    }
}
