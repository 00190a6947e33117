using System;
using System.IO;
using System.Linq;
using Echo.Shared.Api;
using UnityEngine;
using UnityEngine.Networking;

namespace Echo
{
    /// <summary>
    /// The resource location cache of an organisation: the content catalogs Addressables keeps in
    /// persistentDataPath/com.unity.addressables, with a record of the organisation that
    /// downloaded them (its name encrypted as in CacheSystem).
    /// </summary>
    public static class AddressableUtility
    {
        private const string ADDRESSABLES_CACHE_FOLDER_NAME = "com.unity.addressables";
        private const string ORGANIZATIONS_FOLDER_NAME = "organizations";
        private const string CATALOG_FILE_PATTERN = "catalog*.*";

        private static string CacheFolder => Path.Combine(Application.persistentDataPath, ADDRESSABLES_CACHE_FOLDER_NAME);

        /// <summary>
        /// Set as Addressables.WebRequestOverride while content is downloaded: every catalog
        /// requested is recorded for the organisation of the app's current user.
        /// </summary>
        public static void WebRequestOverrideFunc(UnityWebRequest request)
        {
            string organization = GetOrganizationForApp();
            string catalogId = request.url.Split('?')[0];
            if (string.IsNullOrEmpty(organization) || !catalogId.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string recordPath = GetRecordPath(organization);
            string[] catalogIds = File.Exists(recordPath) ? File.ReadAllLines(recordPath) : Array.Empty<string>();
            if (!catalogIds.Contains(catalogId))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(recordPath));
                File.AppendAllLines(recordPath, new[] { catalogId });
            }
        }

        /// <summary>
        /// True when the organisation has downloaded content and Addressables still holds cached
        /// catalogs.
        /// </summary>
        public static bool HasResourceLocationCache(string organization)
        {
            return !string.IsNullOrEmpty(organization) && File.Exists(GetRecordPath(organization))
                && Directory.EnumerateFiles(CacheFolder, CATALOG_FILE_PATTERN).Any();
        }

        /// <summary>
        /// Deletes the cached catalogs of an organisation that downloaded content, and its record,
        /// so the next organisation starts without them.
        /// </summary>
        public static void ClearResourceLocationCache(string organization)
        {
            if (string.IsNullOrEmpty(organization) || !File.Exists(GetRecordPath(organization)))
            {
                return;
            }

            foreach (string catalogFile in Directory.EnumerateFiles(CacheFolder, CATALOG_FILE_PATTERN).ToArray())
            {
                File.Delete(catalogFile);
            }

            File.Delete(GetRecordPath(organization));
            Debug.Log($"[Addressables] Cleared the resource location cache of {organization}.");
        }

        private static string GetRecordPath(string organization)
        {
            return Path.Combine(CacheFolder, ORGANIZATIONS_FOLDER_NAME, EncryptionUtility.EncryptPath(organization));
        }

        private static string GetOrganizationForApp()
        {
            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    return EchoGuide.authentication.currentUser?.organization;
                case EchoAppType.EXPLORE:
                    return EchoExplore.multiplayer.SharedFileInfo.organization;
                default:
                    return null;
            }
        }
    }
}
