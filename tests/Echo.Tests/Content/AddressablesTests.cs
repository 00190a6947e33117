using System.Collections;
using Echo.Networking;
using Xunit;

namespace Echo.Tests
{
    public class AddressablesTests : EngineTests
    {
        [Fact]
        public void GuideDownloadsTheModelBundlesWithItsToken()
        {
            _ = Server;
            StartApp("guide");
            // Set directly instead of logging in; the demo user holds the storage details and the
            // token.
            UserInOrganization user = EchoGuide.authentication.currentUser = Kit.DemoUser;
            var info = new AddressableContentInfo
            {
                catalogStorageName = user.storage, catalogStorageUrl = user.blob_storage_url, catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = new[] { (string)Kit.Seed["models"][0]["modelIdentifier"] }
            };
            // The download size before and after the download.
            var sizes = new long[2];
            bool done = false;

            // Each step is yielded, so the next starts only after it has finished.
            IEnumerator DownloadAndMeasure()
            {
                yield return EchoGuide.content.DetermineContentDownloadSize(info);
                sizes[0] = EchoGuide.content.LatestContentDownloadSize;
                yield return EchoGuide.content.DownloadAddressableBundleContent(info);
                yield return EchoGuide.content.DetermineContentDownloadSize(info);
                sizes[1] = EchoGuide.content.LatestContentDownloadSize;
                done = true;
            }

            EchoApp.Coroutine(DownloadAndMeasure());
            RunUntil(() => done);

            // The bundles are on the private asset host, which wants the user's token as the query string.
            Assert.True(sizes[0] > 0);
            // Once the bundles are cached, nothing is left to download.
            Assert.Equal(0, sizes[1]);
        }
    }
}
