using System;
using System.IO;
using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json;
using UnityEngine;

namespace Echo.Shared.Settings
{
    /// <summary>
    /// Asset holding an editor login plus the content loaded for it, with content arrays kept as
    /// JSON strings so the asset can serialize them.
    /// </summary>
    [CreateAssetMenu(menuName = "Echo/Scenario/EditorUserLogin", fileName = "EditorUserLogin")]
    public class EditorUserLogin : ScriptableObject
    {
        /// <summary>
        /// Groups the database fields, taking the environment from licensetype.
        /// </summary>
        public struct DatabaseCredentials
        {
            public string database_name;
            public string database_user;
            public string database_password;
            public string database_environment;
            
            public DatabaseCredentials(EditorUserLogin login)
            {
                database_name = login.database_name;
                database_user = login.database_user;
                database_password = login.database_password;
                database_environment = login.licensetype;
            }

            /// <summary>
            /// Writes the password in plain text, so this string must stay out of logs.
            /// </summary>
            public override string ToString()
            {
                return $"user={database_user};password={database_password};database={database_name};environment:{database_environment}";
            }
        }
        
        public string username;
        [HideInInspector] public string password;
        [HideInInspector] public string database_name;
        [HideInInspector] public string database_user;
        [HideInInspector] public string database_password;
        public string organization;
        [HideInInspector] public string storage;
        
        public string licensetype;
        [HideInInspector] public string language;
        [HideInInspector] public string api_url;
        [HideInInspector] public string api_subscription_key;
        [HideInInspector] public string blob_storage_url;
        [HideInInspector] public string blob_storage_sas_token;
        
        [SerializeField, HideInInspector] private string _interactableArrayJson;
        [SerializeField, HideInInspector] private string _scenarioArrayJson;
        [SerializeField, HideInInspector] private string _scenarioTemplateArrayJson;
        [SerializeField, HideInInspector] private string _interactableGroupArrayJson;
        [SerializeField, HideInInspector] private string _interactableCreateDataArrayJson;
        [SerializeField, HideInInspector] private string _userUploadedFilePathsJson;
        
        [SerializeField, HideInInspector] private OrganizationContent _organizationContent;

        /// <summary>
        /// A new struct is built on every read, so it reflects current field values rather than a
        /// snapshot.
        /// </summary>
        public DatabaseCredentials Credentials => new(this);
        /// <summary>
        /// Login state rests only on organization being non-empty; the other fields are not
        /// checked.
        /// </summary>
        public bool LoggedIn => !string.IsNullOrEmpty(organization);
        
        /// <summary>
        /// Each getter deserializes on every call and returns null when nothing was stored, so
        /// callers must handle null and avoid calling in tight loops.
        /// </summary>
        public InteractableData[] GetLoadedInteractableData()
        {
            return string.IsNullOrEmpty(_interactableArrayJson) ? null : JsonConvert.DeserializeObject<InteractableData[]>(_interactableArrayJson);
        }
        
        public ScenarioData[] GetLoadedScenarioData()
        {
            return string.IsNullOrEmpty(_scenarioArrayJson) ? null : JsonConvert.DeserializeObject<ScenarioData[]>(_scenarioArrayJson);
        }

        public ScenarioData[] GetLoadedScenarioTemplateData()
        {
            return string.IsNullOrEmpty(_scenarioTemplateArrayJson) ? null : JsonConvert.DeserializeObject<ScenarioData[]>(_scenarioTemplateArrayJson);
        }
        
        public InteractableCreateData[] GetLoadedInteractableCreateData()
        {
            return string.IsNullOrEmpty(_interactableCreateDataArrayJson) ? null : JsonConvert.DeserializeObject<InteractableCreateData[]>(_interactableCreateDataArrayJson);
        }
        
        public InteractableGroup[] GetLoadedInteractableGroups()
        {
            return string.IsNullOrEmpty(_interactableGroupArrayJson) ? null : JsonConvert.DeserializeObject<InteractableGroup[]>(_interactableGroupArrayJson);
        }
        
        public string[] GetUserUploadedFilePaths()
        {
            return string.IsNullOrEmpty(_userUploadedFilePathsJson) ? null : JsonConvert.DeserializeObject<string[]>(_userUploadedFilePathsJson);
        }

        /// <summary>
        /// Returns null when no paths are stored, the stored empty array as is, all file names when
        /// no extensions are given, otherwise only matching names.
        /// </summary>
        public string[] GetUserUploadedFileNames(params string[] extensions)
        {
            var filePaths = GetUserUploadedFilePaths();

            if (filePaths == null)
            {
                return null;
            }
            
            if (filePaths.Length == 0)
            {
                return filePaths;
            }
            
            if (extensions.Length == 0)
            {
                return filePaths.Select(Path.GetFileName).ToArray();
            }

            var fileNames = new System.Collections.Generic.List<string>();

            foreach (var filepath in filePaths)
            {
                var filename = Path.GetFileName(filepath);
                var fileExtension = Path.GetExtension(filename);

                // Matching is exact and case-sensitive and includes the dot, so ".png" matches but
                // "png" or ".PNG" do not; "a/b.png" yields "b.png".
                if (extensions.Contains(fileExtension))
                {
                    fileNames.Add(filename);
                }
            }

            return fileNames.ToArray();
        }
        
        /// <summary>
        /// Passing null stores the JSON text "null", which is not empty, so the matching getter
        /// then returns a null from deserialization.
        /// </summary>
        public void SetLoadedInteractableData(InteractableData[] interactableData)
        {
            _interactableArrayJson = JsonConvert.SerializeObject(interactableData);
        }

        public void SetLoadedScenarioData(ScenarioData[] scenarioData)
        {
            _scenarioArrayJson = JsonConvert.SerializeObject(scenarioData);
        }

        public void SetLoadedScenarioTemplateData(ScenarioData[] scenarioData)
        {
            _scenarioTemplateArrayJson = JsonConvert.SerializeObject(scenarioData);
        }
        
        public void SetLoadedInteractableGroupData(InteractableGroup[] groups)
        {
            _interactableGroupArrayJson = JsonConvert.SerializeObject(groups);
        }
        
        public void SetLoadedInteractableCreateData(InteractableCreateData[] createData)
        {
            _interactableCreateDataArrayJson = JsonConvert.SerializeObject(createData);
        }
        
        public void SetUserUploadedFilePaths(string[] filePaths)
        {
            _userUploadedFilePathsJson = JsonConvert.SerializeObject(filePaths);
        }
    }
}
