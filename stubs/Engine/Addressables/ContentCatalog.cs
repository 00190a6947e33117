// Stand-in for Addressables' locators, locations and scene instances, and the content catalog they come from (a small JSON file of keys and bundles).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }

    /// <summary>
    /// A loaded catalog (stand-in only). Its JSON: {"bundles": {"name": {"url": "...", "size": bytes, "hash": "..."}},
    /// "keys": {"key": ["bundle name", ...]}}: each key (a scene) needs the listed bundles.
    /// </summary>
    internal sealed class ContentCatalog : IResourceLocator
    {
        private readonly Dictionary<string, BundleLocation[]> _keys = new Dictionary<string, BundleLocation[]>();

        internal ContentCatalog(string locatorId, string json)
        {
            LocatorId = locatorId;
            JObject root = JObject.Parse(json);
            var bundles = new Dictionary<string, BundleLocation>();
            foreach (JProperty bundle in ((JObject)root["bundles"]).Properties())
            {
                bundles[bundle.Name] = new BundleLocation(bundle.Name, (string)bundle.Value["url"], (long)bundle.Value["size"], (string)bundle.Value["hash"] ?? "0");
            }

            foreach (JProperty key in ((JObject)root["keys"]).Properties())
            {
                _keys[key.Name] = key.Value.Select(name => bundles.TryGetValue((string)name, out BundleLocation location)
                    ? location
                    : throw new FormatException($"Catalog key {key.Name} names an unknown bundle {name}")).ToArray();
            }
        }

        internal string LocatorId { get; }

        public IEnumerable<object> Keys => _keys.Keys;

        internal bool TryLocate(string key, out BundleLocation[] bundles) => _keys.TryGetValue(key, out bundles);
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        Type ResourceType { get; }
    }

    /// <summary>Where a bundle or a catalog is downloaded from (stand-in only).</summary>
    internal sealed class BundleLocation : IResourceLocation
    {
        internal BundleLocation(string primaryKey, string internalId, long size, string hash, Type resourceType = null)
        {
            PrimaryKey = primaryKey;
            InternalId = internalId;
            Size = size;
            Hash = hash;
            ResourceType = resourceType ?? typeof(IAssetBundleResource);
        }

        public string InternalId { get; }
        public Type ResourceType { get; }
        public string PrimaryKey { get; }
        internal long Size { get; }
        internal string Hash { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public interface IAssetBundleResource
    {
    }

    public struct SceneInstance
    {
        internal SceneInstance(Scene scene)
        {
            Scene = scene;
        }

        public Scene Scene { get; }
    }
}
