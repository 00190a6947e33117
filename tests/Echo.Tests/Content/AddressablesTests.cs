/*
 * Checks that the Guide's content service measures how much the models' bundles need, downloads
 * them, and then measures nothing left. DownloadAndMeasure starts the Guide as the demo user,
 * fills the content info from that user's storage fields and runs one coroutine that measures,
 * downloads and measures again. It pumps the engine until the coroutine is done and returns the
 * two sizes, before and after. The second test first adds a key to the served catalog so that two
 * models together need more bundles than one.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Echo.Networking;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Echo.Tests
{
    public class AddressablesTests : EngineTests
    {
        [Fact]
        public void GuideDownloadsTheModelBundlesWithItsToken()
        {
            // The seed's first model is the only one asked for here.
            long[] sizes = DownloadAndMeasure((string)Kit.Seed["models"][0]["modelIdentifier"]);

            // The bundles are on the private asset host, which wants the user's token as the query string.
            Assert.True(sizes[0] > 0);
            // Measured again after the download, nothing is left to fetch, so every bundle the
            // model needs counts as held.
            Assert.Equal(0, sizes[1]);
        }

        [Fact]
        public void EveryModelsBundlesAreSizedAndDownloaded()
        {
            // A second model whose scene needs the interactables' bundle, which the first model's does not.
            _ = Server;
            // The server's catalog file is changed on disk before the Guide reads it, so the
            // download sees the added key.
            string catalog = Path.Combine(Server.DataFolder, "blob", "demo-organisation", "standalonewindows64", "catalog.json");
            JObject json = JObject.Parse(File.ReadAllText(catalog));
            json["keys"]["second_model"] = new JArray("controlroom_scenes_interactables.bundle");
            File.WriteAllText(catalog, json.ToString());

            long[] sizes = DownloadAndMeasure((string)Kit.Seed["models"][0]["modelIdentifier"], "second");

            // The expected size is the sum over every bundle the catalog lists, so the two models
            // together must need all of them and none may be counted twice.
            Assert.Equal(json["bundles"].Children<JProperty>().Sum(bundle => (long)bundle.Value["size"]), sizes[0]);
            Assert.Equal(0, sizes[1]);
        }

        /// <summary>The Guide's content download for the models: the download size before and after.</summary>
        private long[] DownloadAndMeasure(params string[] models)
        {
            // Server is read only for its getter; the value is thrown away.
            _ = Server;
            StartApp("guide");
            // The demo user is set as the current user directly, without a login, and its storage
            // name, URL and token feed the content info.
            UserInOrganization user = EchoGuide.authentication.currentUser = Kit.DemoUser;
            var info = new AddressableContentInfo
            {
                catalogStorageName = user.storage, catalogStorageUrl = user.blob_storage_url, catalogStorageSasToken = user.blob_storage_sas_token,
                modelIdentifiers = models
            };
            var sizes = new long[2];
            bool done = false;

            // A local iterator so it can write the captured sizes and done; the order measure,
            // download, measure is what makes sizes[1] the size after the download.
            IEnumerator DownloadAndMeasureRoutine()
            {
                yield return EchoGuide.content.DetermineContentDownloadSize(info);
                sizes[0] = EchoGuide.content.LatestContentDownloadSize;
                yield return EchoGuide.content.DownloadAddressableBundleContent(info);
                yield return EchoGuide.content.DetermineContentDownloadSize(info);
                sizes[1] = EchoGuide.content.LatestContentDownloadSize;
                done = true;
            }

            EchoApp.Coroutine(DownloadAndMeasureRoutine());
            // The engine is pumped until the routine sets done.
            RunUntil(() => done);
            return sizes;
        }
    }
}
