using System.IO;
using Xunit;

namespace Echo.Tests.Content
{
    public class GuideContentTests : EngineTests
    {
        private GuideContentUIManager _screen;
        private Popup _popup;
        private int _loaded;
        private int _failed;

        private string PopupText => AppTestUtility.Text(_popup, "popupText");

        private string Status => AppTestUtility.Text(_screen, "contentLoadStatusText");

        /// <summary>The Guide after login on its content screen, as its menu opens it.</summary>
        private UserInOrganization StartGuide()
        {
            _ = Server;
            StartApp("guide");
            UserInOrganization user = AppTestUtility.LogIn("guide.demo", "guide-demo-1");
            _screen = AppTestUtility.GuideScreen<GuideContentUIManager>(out _popup);
            _screen.onContentLoadSuccess.AddListener(() => _loaded++);
            _screen.onContentLoadFail.AddListener(() => _failed++);
            return user;
        }

        [Fact]
        public void GuideDownloadsTheOrganisationsContentAndLaterUsesItOffline()
        {
            UserInOrganization user = StartGuide();

            _screen.LoadContent();
            RunUntil(() => PopupText != "");
            Assert.Contains("contentPopupUpdateTextMandatory", PopupText);
            Assert.Contains("contentPopupUpdateTextFilesize", PopupText);
            _popup.Confirm();
            RunUntil(() => _loaded == 1);
            Assert.Equal("contentStatusUpdateComplete", Status);
            foreach (string cache in new[] { "Models.cache", "Scenario.cache", "Interactables.cache" })
            {
                Assert.True(EchoGuide.caching.FileExists(user, cache), cache);
            }

            AppTestUtility.GoOffline(Server);
            _screen.LoadContent();
            RunUntil(() => _loaded == 2);
            Assert.Equal(new[] { (string)Kit.Seed["models"][0]["modelIdentifier"] }, EchoGuide.models.GetLoadedModelIdentifiers());
        }

        /// <summary>
        /// Offline without cached content the Guide has nothing to show; with the backend gone after a good connection
        /// check the update fails. Either way the popup tells the user, and confirming it leaves the content screen.
        /// </summary>
        [Theory]
        [InlineData(true, "contentStatusMissingData", "contentPopupCacheText")]
        [InlineData(false, "contentStatusLoadFail", "contentPopupErrorText")]
        public void WithoutContentThePopupSaysWhy(bool offline, string status, string popupText)
        {
            StartGuide();
            if (offline)
            {
                AppTestUtility.GoOffline(Server);
            }
            else
            {
                Server.Stop();
            }

            _screen.LoadContent();
            RunUntil(() => PopupText != "");
            Assert.Equal(popupText, PopupText);
            Assert.Equal(status, Status);
            _popup.Confirm();

            Assert.Equal(1, _failed);
            Assert.Equal(0, _loaded);
        }

        /// <summary>
        /// The update fails, and says so, when the catalog can't be had or lacks the model's key (the size check fails),
        /// or when a bundle can't be had (the download after the prompt fails).
        /// </summary>
        [Theory]
        [InlineData("catalog.json", null, false)]
        [InlineData("catalog.json", "{\"bundles\": {}, \"keys\": {}}", false)]
        [InlineData("controlroom_scenes_model.bundle", null, true)]
        public void AContentFileTheServerCantGiveFailsTheUpdate(string file, string replacement, bool promptedFirst)
        {
            StartGuide();
            string path = Path.Combine(Server.DataFolder, "blob", "demo-organisation", "standalonewindows64", file);
            if (replacement == null)
            {
                File.Delete(path);
            }
            else
            {
                File.WriteAllText(path, replacement);
            }

            _screen.LoadContent();
            RunUntil(() => PopupText != "");
            Assert.Equal(promptedFirst, PopupText != "contentPopupErrorText");
            if (promptedFirst)
            {
                _popup.Confirm();
                RunUntil(() => Status == "contentStatusLoadFail" || _loaded > 0);
            }

            Assert.Equal("contentStatusLoadFail", Status);
            Assert.Equal("contentPopupErrorText", PopupText);
            Assert.Equal(0, _loaded);
        }
    }
}
