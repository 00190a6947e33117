using System.Collections;
using Xunit;

namespace Echo.Tests
{
    public class MediaCacheTests : EngineTests
    {
        [Fact]
        public void CachedImagesAreFoundAgainAfterTheRuntimeCacheIsRebuilt()
        {
            // The getter is read only for its side effect, before the app starts; the empty-cache
            // test does without it.
            _ = Server;
            StartApp("create");
            UserInOrganization user = Kit.DemoUser;
            bool done = false;

            IEnumerator Download()
            {
                yield return EchoCreate.images.DownloadRoutineParallel(user, ImageType.UserUploadedImage);
                done = true;
            }

            EchoApp.Coroutine(Download());
            // The download must finish before the cache is cleared, or the rebuild could run
            // before the file is on disk.
            RunUntil(() => done);
            // As after a new login: the memory cache is rebuilt from the files on disk.
            EchoCreate.images.ClearRuntimeCache();
            EchoCreate.images.InitializeRuntimeCache(user, EchoCreate.caching);

            Assert.Equal(new[] { "sample.png" }, EchoCreate.images.GetCachedFileNames(ImageType.UserUploadedImage));
            Assert.NotNull(EchoCreate.images.GetTexture("sample.png"));
        }

        [Fact]
        public void AnEmptyVideoCacheFileLeavesAnEmptyVideoList()
        {
            StartApp("create");
            UserInOrganization user = Kit.DemoUser;
            // A cache file left empty, e.g. by an interrupted write.
            EchoCreate.caching.StoreBytesToCache(user, new byte[0], "Videos.cache");

            // A zero-length cache file has to be read without throwing and give an empty list.
            EchoCreate.videos.InitializeRuntimeCache(user, EchoCreate.caching);

            Assert.Empty(EchoCreate.videos.GetCachedFileNames());
        }
    }
}
