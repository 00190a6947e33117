// Stand-in for the organisations' databases behind the web API: one JSON file per database under databases/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EchoServer
{
    /// <summary>
    /// A database file holds the organisation's settings (storage, credentials, urls, keys), its users and
    /// the tables models, interactables, interactableGroups, interactableCreateData, scenarios, templates
    /// and scenarioCreationData. Every call reads the files again, so edits on disk show at once.
    /// </summary>
    public sealed class DataStore
    {
        private readonly string _databaseFolder;

        public string BlobFolder { get; }
        public string LogFolder { get; }

        public DataStore(string dataFolder)
        {
            _databaseFolder = Path.Combine(dataFolder, "databases");
            BlobFolder = Path.Combine(dataFolder, "blob");
            LogFolder = Path.Combine(dataFolder, "logs");
        }

        public IEnumerable<JObject> Databases()
        {
            if (!Directory.Exists(_databaseFolder)) return Enumerable.Empty<JObject>();
            return Directory.GetFiles(_databaseFolder, "*.json").OrderBy(f => f).Select(f => (JObject)Parse(File.ReadAllText(f)));
        }

        public JObject FindByKey(string subscriptionKey)
        {
            return Databases().FirstOrDefault(db => !string.IsNullOrEmpty(subscriptionKey) && (string)db["api_subscription_key"] == subscriptionKey);
        }

        public JObject FindUser(JObject db, string username)
        {
            return db["users"]?.Children<JObject>().FirstOrDefault(u => (string)u["username"] == username);
        }

        public IEnumerable<string> BlobHosts()
        {
            return Databases().Select(db => Uri.TryCreate((string)db["blob_storage_url"], UriKind.Absolute, out Uri uri) ? uri.Host : null)
                .Where(host => host != null);
        }

        public void Save(JObject db)
        {
            Directory.CreateDirectory(_databaseFolder);
            File.WriteAllText(Path.Combine(_databaseFolder, (string)db["database_name"] + ".json"), db.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Dates stay strings, so text such as "02-05-2024 10:15" comes back as it went in.
        /// </summary>
        public static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }
    }
}
