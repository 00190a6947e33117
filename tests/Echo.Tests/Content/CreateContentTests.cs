/*
 * Tests Create's content screen after a real login against the test server. StartCreate opens the
 * screen and its popup and counts every success and failure event the screen raises, so each test
 * can check how many of each happened. The tests cover a load that succeeds, a load with the
 * server stopped that fails through the popup, and a popup reopened while it is still fading in.
 */
using Echo.Create.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Content
{
    public class CreateContentTests : EngineTests
    {
        private CreateContentUIManager _screen;
        private Popup _popup;
        /// <summary>
        /// Raised counts of onContentLoadSuccess and onContentLoadFail; each test starts from zero
        /// as StartCreate runs once per test.
        /// </summary>
        private int _loaded;
        private int _failed;

        /// <summary>Create after login on its content screen, as its menu opens it.</summary>
        private void StartCreate()
        {
            _ = Server;
            StartApp("create");
            AppTestUtility.LogIn("create.demo", "create-demo-1");
            _screen = AppTestUtility.CreateScreen<CreateContentUIManager>(out _popup);
            _screen.onContentLoadSuccess.AddListener(() => _loaded++);
            _screen.onContentLoadFail.AddListener(() => _failed++);
        }

        [Fact]
        public void CreateLoadsTheOrganisationsContentWithProgress()
        {
            StartCreate();

            _screen.LoadContent();
            // Waits for the first success event.
            RunUntil(() => _loaded == 1);

            Assert.Equal("_contentLoadSuccessText", AppTestUtility.Text(_screen, "_contentLoadStatusText"));
            // A finished load leaves the progress bar full.
            Assert.Equal(1f, Kit.Get<Image>(_screen, "_contentLoadStatusBarProgress").fillAmount);
            Assert.Equal(new[] { (string)Kit.Seed["models"][0]["modelIdentifier"] }, EchoCreate.models.GetLoadedModelIdentifiers());
            Assert.False(_popup.IsOpened);
        }

        [Fact]
        public void AFailedDownloadOpensThePopupWithItsReason()
        {
            StartCreate();
            // The server stops after the login, so only the content load meets a missing backend.
            Server.Stop();

            _screen.LoadContent();
            // Waits for the title to be filled as well as for the popup to open, so the checks
            // below read its final text.
            RunUntil(() => _popup.IsOpened && AppTestUtility.Text(_popup, "titleText") != "");
            Assert.Equal("_contentLoadFailTitle", AppTestUtility.Text(_popup, "titleText"));
            Assert.NotEqual("", AppTestUtility.Text(_popup, "popupText"));
            Assert.Equal("_contentLoadFailText", AppTestUtility.Text(_screen, "_contentLoadStatusText"));
            // The fail count is checked only after the popup is confirmed.
            _popup.Confirm();

            Assert.Equal(1, _failed);
            Assert.Equal(0, _loaded);
        }

        [Fact]
        public void APopupOpenedAgainWhileFadingInEndsFullyShown()
        {
            StartCreate();
            // Shown once and closed, so it is hidden.
            _popup.Open();
            _popup.Close();
            RunUntil(() => !_popup.gameObject.activeSelf);

            // One tick into the fade-in, the same popup is opened again with another text.
            _popup.OpenWithText("a", "b", false);
            Engine.Tick();
            _popup.OpenWithText("a", "c", false);
            // The wait has a bound of 1, so an alpha that stops short of 1 fails the assertion
            // below rather than hanging the test.
            Engine.RunUntil(() => _popup.GetComponent<CanvasGroup>().alpha == 1f, 1);

            Assert.Equal(1f, _popup.GetComponent<CanvasGroup>().alpha);
        }
    }
}
