using Echo.Shared.Api;
using Newtonsoft.Json;

namespace Echo.Networking
{
    /// <summary>
    /// Represents information about addressable content related to an organisase Model.
    /// </summary>
    public struct AddressableContentInfo
    {
        /// <summary>
        /// The storage account name of the Azure blob storage where the content is located.
        /// </summary>
        public string catalogStorageName;
        
        /// <summary>
        /// The URL of the Azure blob storage where the content is located.
        /// </summary>
        public string catalogStorageUrl;
        
        /// <summary>
        /// The security access token for authenticating access to the Azure blob storage.
        /// Needs to be prefixed with '?'.
        /// </summary>
        public string catalogStorageSasToken;

        /// <summary>
        /// The identifiers of the models associated with addressable content
        /// </summary>
        public string[] modelIdentifiers;
        
        /// <summary>
        /// Serializes the object to a JSON string.
        /// </summary>
        /// <param name="encrypt">Whether to encrypt the JSON when serializing.</param>
        /// <param name="prettyPrint">Whether to indent the JSON.</param>
        public string ToJson(bool encrypt = true, bool prettyPrint = false)
        {
            // Public fields are serialized as they are. The SAS token keeps its leading '?'
            // because callers append it straight onto blob URLs.
            string jsonString = JsonConvert.SerializeObject(this, prettyPrint ? Formatting.Indented : Formatting.None);

            if (encrypt)
            {
                // EncryptString returns null on failure, so this method can return null when
                // encrypt is true.
                jsonString = EncryptionUtility.EncryptString(jsonString);
            }
            
            return jsonString;
        }

        /// <summary>
        /// Deserializes the JSON string into an instance of AddressableContentInfo.
        /// </summary>
        /// <param name="jsonString">The JSON string to deserialize.</param>
        /// <param name="encrypted">Whether the JSON is encrypted.</param>
        public static AddressableContentInfo FromJson(string jsonString, bool encrypted)
        {
            if (encrypted)
            {
                // The flag must match the one used with ToJson. DecryptString returns null when
                // the input is not Base64 that it can decrypt.
                jsonString = EncryptionUtility.DecryptString(jsonString);
            }
            
            return JsonConvert.DeserializeObject<AddressableContentInfo>(jsonString);
        }
    }
}
