using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Echo.Networking
{
    /// <summary>
    /// Adds a SAS token to Addressables asset bundle URLs on the two private blob hosts checked
    /// below. Every other location id passes through unchanged.
    /// </summary>
    public static class AddressableIdTransformer
    {
        /// <summary>
        /// Determines the SAS token for the certain application. SAS tokens differ.
        /// </summary>
        private static string GetSasTokenForApp()
        {
            // UNKNOWN and CREATE yield an empty token, which leaves the bundle URL without one.
            switch (EchoApp.Type)
            {
                case EchoAppType.UNKNOWN:
                    Debug.LogWarning("No application type set for the current application.");
                    break;
                case EchoAppType.GUIDE:
                    // return SasToken token from the current logged-in user.
                    return EchoGuide.authentication.currentUser.blob_storage_sas_token;
                case EchoAppType.EXPLORE:
                    // return sas token from the payload that should be received after joining a multiplayer instance.
                    return EchoExplore.multiplayer.SharedAddressableInfo.catalogStorageSasToken;
                case EchoAppType.CREATE:
                    return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends a SAS token onto the asset URL if the asset is from a private Azure blob containter, 
        /// doesn't apply it when not from a private container.
        /// </summary>
        private static string SasTokenAppender(IResourceLocation location)
        {
            // Check if Id is from asset bundle and that it's from a private Blob container.
            if (location.ResourceType == typeof(IAssetBundleResource))
            {
                if (location.InternalId.StartsWith("https://assets-dev.storage.example/") ||
                    location.InternalId.StartsWith("https://assets.storage.example/"))
                {
                    // Get the specific Sas token based on the application we're currently on.
                    string sasToken = GetSasTokenForApp();
                    // The token is looked up on every load, so a token set after login applies to
                    // later requests. It is appended verbatim, so it must start with '?' or be
                    // empty.
                    return location.InternalId + sasToken;
                }
            }

            return location.InternalId;
        }
        
        /// <summary>
        /// Automatically set the SasToken appender when the game starts.
        /// No manual calls required.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void SetInternalIdTransformFunction()
        {
            // Assigning here replaces any transform previously set on Addressables.
            Addressables.InternalIdTransformFunc = SasTokenAppender;
        }
    }
}
