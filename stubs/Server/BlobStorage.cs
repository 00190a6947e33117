// Stand-in for Azure Blob Storage: serves the files under blob/{storage}/ and runs the API's file functions on them.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EchoServer
{
    public sealed class BlobStorage
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] VideoExtensions = { ".mp4", ".webm", ".mov" };

        private readonly DataStore _store;

        public BlobStorage(DataStore store)
        {
            _store = store;
        }

        /// <summary>
        /// GET /{storage}/{path}?{sas}: the SAS token is not checked, but a request without one is refused.
        /// </summary>
        public Reply Get(string path, string query)
        {
            if (string.IsNullOrEmpty(query) || query == "?") return Error(403, "AuthenticationFailed", "Server failed to authenticate the request.");

            string file = Resolve(_store.BlobFolder, Uri.UnescapeDataString(path.TrimStart('/')));
            if (file == null || !File.Exists(file)) return Error(404, "BlobNotFound", "The specified blob does not exist.");

            string contentType = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".mp4" => "video/mp4",
                ".json" => "application/json",
                _ => "application/octet-stream"
            };
            return Reply.Bytes(File.ReadAllBytes(file), contentType);
        }

        /// <summary>
        /// GetFileList answers the paths of the files directly in folder_name, relative to the storage.
        /// UploadFile and DeleteFile take a file name (stored under user-uploads/images or /videos by its
        /// extension) or a path relative to the storage.
        /// </summary>
        public Reply Handle(string function, JObject db, JObject request)
        {
            string root = Path.Combine(_store.BlobFolder, (string)db["storage"]);

            if (function == "GetFileList")
            {
                string folder = Resolve(root, (string)request["folder_name"] ?? string.Empty);
                if (folder == null) return Reply.Text(400, "Invalid folder_name.");
                var paths = Directory.Exists(folder)
                    ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => Path.GetRelativePath(root, f).Replace('\\', '/'))
                    : Enumerable.Empty<string>();
                return WebApi.Encrypted(new JArray(paths).ToString(Formatting.None));
            }

            string name = (string)request["file_name"] ?? string.Empty;
            string extension = Path.GetExtension(name).ToLowerInvariant();
            string folderName = ImageExtensions.Contains(extension) ? "user-uploads/images" : VideoExtensions.Contains(extension) ? "user-uploads/videos" : null;
            string file = name.Contains('/') ? Resolve(root, name) : folderName == null ? null : Resolve(root, folderName + "/" + name);
            if (file == null || name.Length == 0) return Reply.Text(400, "Invalid file_name.");

            if (function == "DeleteFile")
            {
                if (!File.Exists(file)) return Reply.Text(404, "File not found.");
                File.Delete(file);
                return WebApi.Encrypted("File deleted");
            }

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String((string)request["file_bytes"]);
            }
            catch (Exception)
            {
                return Reply.Text(400, "file_bytes is not Base64.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return WebApi.Encrypted("File uploaded");
        }

        /// <summary>
        /// The full path of relative under root, or null when it would leave root.
        /// </summary>
        private static string Resolve(string root, string relative)
        {
            string fullRoot = Path.GetFullPath(root);
            string full = Path.GetFullPath(Path.Combine(fullRoot, relative));
            return full == fullRoot || full.StartsWith(fullRoot + Path.DirectorySeparatorChar) ? full : null;
        }

        private static Reply Error(int status, string code, string message)
        {
            return Reply.Text(status, $"<?xml version=\"1.0\" encoding=\"utf-8\"?><Error><Code>{code}</Code><Message>{message}</Message></Error>", "application/xml");
        }
    }
}
