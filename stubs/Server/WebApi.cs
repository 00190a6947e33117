// Stand-in for the platform's web API (functions behind API Management): encrypted POST bodies and answers, per-organisation data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EchoServer
{
    /// <summary>
    /// The function is the last segment of the path. Authenticate takes the platform keys; every other
    /// function takes the organisation's own key and works on that organisation's database.
    /// </summary>
    public sealed class WebApi
    {
        private const string ENCRYPTION_KEY = "REPLACE-WITH-24CHAR-KEY!";
        private static readonly string[] PlatformKeys = { "YOUR_SUBSCRIPTION_KEY", "YOUR_DEV_SUBSCRIPTION_KEY" };
        private static readonly string[] OrganisationFields =
        {
            "organization", "storage", "database_name", "database_user", "database_password",
            "api_url", "api_subscription_key", "blob_storage_url", "blob_storage_sas_token"
        };

        private static readonly Dictionary<string, string> ListTables = new Dictionary<string, string>
        {
            { "GetModelList", "models" }, { "GetScenarioList", "scenarios" }, { "GetPublishedScenarioList", "scenarios" },
            { "GetScenarioTemplateList", "templates" }, { "GetScenarioCreationDataList", "scenarioCreationData" },
            { "GetInteractableList", "interactables" }, { "GetInteractableGroupList", "interactableGroups" },
            { "GetInteractableCreateDataList", "interactableCreateData" },
        };

        private static readonly Dictionary<string, string> WriteTables = new Dictionary<string, string>
        {
            { "UploadScenario", "scenarios" }, { "DeleteScenario", "scenarios" },
            { "PublishScenario", "scenarios" }, { "UnPublishScenario", "scenarios" },
            { "UploadScenarioTemplate", "templates" }, { "DeleteScenarioTemplate", "templates" },
            { "UploadScenarioCreationData", "scenarioCreationData" }, { "DeleteScenarioCreationData", "scenarioCreationData" },
        };

        private readonly DataStore _store;
        private readonly BlobStorage _blob;

        public WebApi(DataStore store, BlobStorage blob)
        {
            _store = store;
            _blob = blob;
        }

        public Reply Handle(string function, string key, string body)
        {
            if (function == "Authenticate") return Authenticate(key, body);

            JObject db = _store.FindByKey(key);
            if (db == null) return Unauthorized();
            JObject request = ParseObject(Decrypt(body));
            if (request == null) return Reply.Text(400, "The request body could not be decrypted.");

            if (ListTables.TryGetValue(function, out string table) || WriteTables.TryGetValue(function, out table))
            {
                bool sameDatabase = new[] { "database_name", "database_user", "database_password" }
                    .All(field => (string)request[field] == (string)db[field]);
                if (!sameDatabase) return Reply.Text(400, "Invalid database credentials.");
                return ListTables.ContainsKey(function) ? List(db, table, function == "GetPublishedScenarioList") : Write(db, table, function, request);
            }

            switch (function)
            {
                case "GetFileList":
                case "UploadFile":
                case "DeleteFile":
                    if ((string)request["organization_name"] != (string)db["organization"]) return Reply.Text(400, "Unknown organisation.");
                    return _blob.Handle(function, db, request);
                case "UploadSystemLog":
                    if ((string)request["organization"] != (string)db["organization"]) return Reply.Text(400, "Unknown organisation.");
                    Directory.CreateDirectory(_store.LogFolder);
                    File.AppendAllText(Path.Combine(_store.LogFolder, "UploadSystemLog.log"), request.ToString(Formatting.None) + Environment.NewLine);
                    return Encrypted("Log stored");
                case "CheckLicense":
                case "ActivateLicense":
                    return LicenceServer.Refuse();
                default:
                    return Reply.Text(404, "Function not found.");
            }
        }

        /// <summary>
        /// Answers the organisation's users (with their passwords, as the apps check them offline), or the
        /// texts "No credentials entered" / "User not found".
        /// </summary>
        private Reply Authenticate(string key, string body)
        {
            if (!PlatformKeys.Contains(key)) return Unauthorized();
            if (string.IsNullOrWhiteSpace(body)) return Encrypted("No credentials entered");
            JObject credentials = ParseObject(Decrypt(body));
            if (credentials == null) return Reply.Text(400, "The request body could not be decrypted.");

            string username = (string)credentials["username"];
            string password = (string)credentials["password"];
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) return Encrypted("No credentials entered");

            foreach (JObject db in _store.Databases())
            {
                JObject user = _store.FindUser(db, username);
                if (user == null || (string)user["password"] != password) continue;

                var users = new JArray();
                foreach (JObject member in db["users"].Children<JObject>())
                {
                    var answer = (JObject)member.DeepClone();
                    foreach (string field in OrganisationFields)
                    {
                        answer[field] = db[field]?.DeepClone();
                    }
                    answer["organization_content"] = db["organization_content"]?.ToString(Formatting.None) ?? string.Empty;
                    users.Add(answer);
                }
                return Encrypted(users.ToString(Formatting.None));
            }

            return Encrypted("User not found");
        }

        /// <summary>
        /// Rows go out as stored, with each ...Content object turned into a JSON string.
        /// </summary>
        private static Reply List(JObject db, string table, bool publishedOnly)
        {
            var list = new JArray();
            foreach (JObject row in db[table]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                if (publishedOnly && !((bool?)row["published"] ?? false)) continue;

                var answer = new JObject();
                foreach (JProperty property in row.Properties())
                {
                    answer[property.Name] = property.Name.EndsWith("Content") && property.Value is JContainer
                        ? property.Value.ToString(Formatting.None)
                        : property.Value.DeepClone();
                }
                list.Add(answer);
            }
            return Encrypted(list.ToString(Formatting.None));
        }

        private Reply Write(JObject db, string table, string function, JObject request)
        {
            string id = (string)request["scenario_identifier"];
            if (string.IsNullOrEmpty(id)) return Reply.Text(400, "scenario_identifier is missing.");

            var rows = (JArray)(db[table] ??= new JArray());
            JObject row = rows.Children<JObject>().FirstOrDefault(r => (string)r["scenarioIdentifier"] == id);

            if (function.StartsWith("Upload"))
            {
                JToken content;
                try
                {
                    content = DataStore.Parse((string)request["scenario_content"]);
                }
                catch (Exception)
                {
                    return Reply.Text(400, "scenario_content is not JSON text.");
                }

                if (row == null)
                {
                    row = new JObject { ["scenarioIdentifier"] = id };
                    rows.Add(row);
                }
                if (table != "scenarioCreationData")
                {
                    row["modelIdentifier"] = (string)request["model_identifier"];
                    row["lastUpdated"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
                    row["published"] = (bool?)row["published"] ?? false;
                }
                row["scenarioContent"] = content;
            }
            else if (row == null)
            {
                return Reply.Text(404, "Scenario not found.");
            }
            else if (function.StartsWith("Delete"))
            {
                row.Remove();
            }
            else
            {
                row["published"] = function == "PublishScenario";
            }

            _store.Save(db);
            return Encrypted($"{function} {id}: done");
        }

        private static Reply Unauthorized()
        {
            return Reply.Text(401, "{ \"statusCode\": 401, \"message\": \"Access denied due to invalid subscription key. Make sure to provide a valid key for an active subscription.\" }", "application/json");
        }

        private static JObject ParseObject(string json)
        {
            try
            {
                return json == null ? null : DataStore.Parse(json) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static Reply Encrypted(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using TripleDES des = CreateCipher();
            return Reply.Text(200, Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)));
        }

        private static string Decrypt(string text)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text.Trim());
                using TripleDES des = CreateCipher();
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// As src/Echo/Shared/Api/EncryptionUtility.cs: TripleDES, CBC, PKCS7, its key and an IV of eight zero bytes.
        /// </summary>
        private static TripleDES CreateCipher()
        {
            TripleDES des = TripleDES.Create();
            des.Key = Encoding.UTF8.GetBytes(ENCRYPTION_KEY);
            des.IV = new byte[8];
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
