using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class EncryptionUtilityTests : EngineTests
    {
        [Fact]
        public void CachedTextIsFoundAgainAndDecryptsBack()
        {
            var cache = new GameObject("Cache").AddComponent<CacheSystem>();
            var user = new UserInOrganization { organization = "DemoOrganisation" };

            cache.StoreTextToCache(user, "{\"language\":\"nl\"}", "users.cache");

            // The organisation folder is the encrypted name, so it must come out the same each time.
            Assert.True(cache.FileExists(user, "users.cache"));
            Assert.Equal("{\"language\":\"nl\"}", cache.ReadTextFromCache(cache.GetCachePathForUser(user, "users.cache")));
        }
    }
}
