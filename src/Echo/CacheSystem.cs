using System;
using System.IO;
using System.Linq;
using Echo.Shared.Api;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Stores per-organization cache files under the persistent data path, with the organization
    /// folder name passed through EncryptionUtility.EncryptPath. Every read, write and delete is
    /// skipped on WebGL.
    /// </summary>
    public class CacheSystem : EchoSystem
    {
        /// <summary>
        /// Fixed for the object's lifetime: on WebGL every store is a no-op, reads return empty or
        /// null, and nothing is deleted.
        /// </summary>
        private readonly bool _cacheEnabled = Application.platform != RuntimePlatform.WebGLPlayer;

        #region Getters
        public bool FileExists(UserInOrganization user, string cacheFileName)
        {
            var filePath = GetCachePathForUser(user, cacheFileName);
            // The combined relative path is resolved against persistentDataPath, the same root the
            // Store methods write under.
            return File.Exists(Path.Combine(Application.persistentDataPath, filePath));
        }

        public bool FolderExists(UserInOrganization user, string cacheFolderName)
        {
            var filePath = GetCachePathForUser(user, cacheFolderName);
            return Directory.Exists(Path.Combine(Application.persistentDataPath, filePath));
        }

        /// <summary>
        /// Returns a path relative to persistentDataPath, formed from the encrypted organization
        /// folder and then the path, so users in the same organization share files.
        /// </summary>
        public string GetCachePathForUser(UserInOrganization user, string path)
        {
            return Path.Combine(EncryptionUtility.EncryptPath(user.organization), path);
        }

        /// <summary>
        /// Throws if the folder does not exist, since Directory.GetFiles is called directly. Check
        /// FolderExists first.
        /// </summary>
        public string[] GetCacheFileNamesForUser(UserInOrganization user, string path)
        {
            var cachePath = GetCachePathForUser(user, path);

            var files = Directory.GetFiles(Path.Combine(Application.persistentDataPath, cachePath));

            // An empty result is handed back as it is, so callers get an empty array, never null.
            if (files.Length == 0) return files;

            // The names keep their extensions, so they can be read back as they were stored.
            return files.Select(Path.GetFileName).ToArray();
        }
        #endregion
        
        #region Store
        /// <summary>
        /// The user overloads only add the organization folder, and the path-based overloads below
        /// do the work.
        /// </summary>
        public void StoreTextToCache(UserInOrganization user, string text, string cacheFileName)
        {
            var filePath = GetCachePathForUser(user, cacheFileName);

            StoreTextToCache(text, filePath);
        }
        public void StoreBytesToCache(UserInOrganization user, byte[] bytes, string cacheFileName)
        {
            var filePath = GetCachePathForUser(user, cacheFileName);

            StoreBytesToCache(bytes, filePath);
        }
        /// <summary>
        /// Text is encrypted before writing, so it must be read back with ReadTextFromCache, not as
        /// raw bytes. Errors are logged and swallowed, and the caller gets no signal that the write
        /// failed.
        /// </summary>
        public void StoreTextToCache(string text, string cacheFileName)
        {
            try
            {
                if (!_cacheEnabled) return;
                
                var filePath = Path.Combine(Application.persistentDataPath, cacheFileName);
                var folderPath = Path.GetDirectoryName(filePath);

                // Creating the directory first lets the first write into a new organization folder
                // succeed.
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                
                Debug.Log($"[CacheSystem] Writing to: {filePath}");
                File.WriteAllText(filePath, EncryptionUtility.EncryptString(text));
            }
            catch (Exception e)
            {
                Debug.Log($"[CacheSystem] StoreJsonToCache error: {e.Message}");
            }
        }
        
        /// <summary>
        /// Bytes are written unencrypted, unlike text. Errors are logged and swallowed.
        /// </summary>
        public void StoreBytesToCache(byte[] bytes, string cacheFileName)
        {
            try
            {
                if (!_cacheEnabled) return;
                
                var filePath = Path.Combine(Application.persistentDataPath, cacheFileName);
                var folderPath = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                
                Debug.Log($"[CacheSystem] Writing to: {filePath}");
                File.WriteAllBytes(filePath, bytes);
            }
            catch (Exception e)
            {
                Debug.Log($"[CacheSystem] StoreJsonToCache error: {e.Message}");
            }
        }
        #endregion

        #region Read
        /// <summary>
        /// Returns an empty string when caching is disabled, when the file is missing, or when
        /// decryption throws. Callers cannot tell these cases from an empty stored value.
        /// </summary>
        public string ReadTextFromCache(string cacheFileName)
        {
            try
            {
                if (_cacheEnabled)
                {
                    var filePath = Path.Combine(Application.persistentDataPath, cacheFileName);
                    Debug.Log($"[CacheSystem] Reading text from: {filePath}");
                    return EncryptionUtility.DecryptString(File.ReadAllText(filePath));
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                Debug.Log($"[CacheSystem] ReadTextFromCache error: {e.Message}");
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Returns null when caching is disabled or the read fails, so callers must check for null.
        /// </summary>
        public byte[] ReadBytesFromCache(string cacheFileName)
        {
            try
            {
                if (_cacheEnabled)
                {
                    var filePath = Path.Combine(Application.persistentDataPath, cacheFileName);
                    Debug.Log($"[CacheSystem] Reading bytes from: {filePath}");
                    return File.ReadAllBytes(filePath);
                }

                return null;
            }
            catch (Exception e)
            {
                Debug.Log($"[CacheSystem] ReadBytesFromCache error: {e.Message}");
                return null;
            }
        }
        #endregion

        #region Delete
        public void DeleteCacheFile(string cacheFileName)
        {
            try
            {
                if (_cacheEnabled) {
                    var filePath = Path.Combine(Application.persistentDataPath, cacheFileName);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log($"[CacheSystem] DeleteCache error: {e.Message}");
            }
        }

        /// <summary>
        /// Removes the whole organization folder recursively, taking every user's cached data in
        /// that organization with it.
        /// </summary>
        public void DeleteOrganisationCacheFolder(string organization)
        {
            var encryptedOrganization = EncryptionUtility.EncryptPath(organization);
            var organizationPath = Path.Combine(Application.persistentDataPath, encryptedOrganization);

            // The existence check sits outside the try, so a missing folder is a quiet no-op.
            if (!Directory.Exists(organizationPath)) return;

            try
            {
                Directory.Delete(organizationPath, true);
            }
            catch (IOException)
            {
                // A single retry after an IOException. If the retry throws as well, that exception
                // is not caught here and reaches the caller.
                Directory.Delete(organizationPath, true);
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.LogError($"[CacheSystem] ClearCacheForUserOrganisation: Access denied to {organizationPath}, {e.Message}");
            }

        }
        #endregion
    }
}
