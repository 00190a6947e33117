using System.IO;
using UnityEngine;
using Xunit;

namespace Echo.Tests.Apps
{
    public class CacheTests : EngineTests
    {
        /// <summary>
        /// Only the organisation is set; it is the user field these cache calls are given.
        /// </summary>
        private static readonly UserInOrganization User = new UserInOrganization { organization = "DemoOrganisation" };

        [Fact]
        public void FilesAreKeptInTheOrganisationsFolderAndTextOnlyEncrypted()
        {
            StartApp("create");
            CacheSystem cache = EchoCreate.caching;

            cache.StoreBytesToCache(User, new byte[] { 1, 2, 3 }, Path.Combine("Images", "pump.png"));
            cache.StoreTextToCache(User, "[{\"title\":\"Pomp\"}]", "Interactables.cache");

            Assert.Equal(new[] { "pump.png" }, cache.GetCacheFileNamesForUser(User, "Images"));
            Assert.Equal(new byte[] { 1, 2, 3 }, cache.ReadBytesFromCache(cache.GetCachePathForUser(User, Path.Combine("Images", "pump.png"))));
            // Reads the file on disk directly rather than through the cache, so the assert sees
            // the encrypted form and not the decrypted text.
            string stored = File.ReadAllText(Path.Combine(Application.persistentDataPath, cache.GetCachePathForUser(User, "Interactables.cache")));
            Assert.DoesNotContain("Pomp", stored);
            Assert.Equal("[{\"title\":\"Pomp\"}]", cache.ReadTextFromCache(cache.GetCachePathForUser(User, "Interactables.cache")));
            // The user's folder is derived from the organisation but does not hold its name in
            // plain form.
            Assert.DoesNotContain(User.organization, cache.GetCachePathForUser(User, ""));
        }

        [Fact]
        public void AMissingFileReadsAsNothing()
        {
            StartApp("create");
            string path = EchoCreate.caching.GetCachePathForUser(User, "Models.cache");

            Assert.False(EchoCreate.caching.FileExists(User, "Models.cache"));
            // Missing text reads as an empty string and missing bytes as null, so callers must
            // handle both.
            Assert.Equal("", EchoCreate.caching.ReadTextFromCache(path));
            Assert.Null(EchoCreate.caching.ReadBytesFromCache(path));
        }

        /// <summary>The first value is only stored; a later different one is reported with the value it replaces.</summary>
        [Fact]
        public void APlayerPrefReportsAChangeWithItsOldValue()
        {
            // With nothing stored, old is empty and false is returned, even though the value is
            // now stored.
            Assert.False(PlayerPrefUtility.TryUpdateValue("organisation", "First", out string old));
            Assert.Equal("", old);
            // The same value again counts as no change.
            Assert.False(PlayerPrefUtility.TryUpdateValue("organisation", "First", out _));
            Assert.True(PlayerPrefUtility.TryUpdateValue("organisation", "Second", out old));
            Assert.Equal("First", old);
            Assert.Equal("Second", PlayerPrefs.GetString("organisation"));
        }
    }
}
