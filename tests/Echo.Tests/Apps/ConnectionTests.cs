using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Apps
{
    public class ConnectionTests : EngineTests
    {
        private int _succeeded;
        private int _failed;

        private ConnectionUIManager Screen(string app, out Popup popup)
        {
            ConnectionUIManager screen;
            if (app == "guide")
            {
                screen = AppTestUtility.GuideScreen<ConnectionUIManager>(out popup);
            }
            else
            {
                // Any app other than the Guide gets the screen on a bare canvas with no popup. The
                // canvas stays inactive until the texts are keyed.
                var canvas = new GameObject("Canvas", typeof(RectTransform));
                canvas.SetActive(false);
                screen = AppTestUtility.Keys(Kit.Add<ConnectionUIManager>(canvas.transform));
                canvas.SetActive(true);
                popup = null;
            }

            // The counters start at zero per test, since xUnit makes a new instance for each test.
            screen.onConnectionCheckSuccess.AddListener(() => _succeeded++);
            screen.onConnectionCheckFail.AddListener(() => _failed++);
            return screen;
        }

        /// <summary>The header's offline indicator, shown as the next page opens after the check.</summary>
        private static bool OfflineIndicatorShows()
        {
            var indicator = new GameObject("Offline Indicator", typeof(RectTransform), typeof(Image));
            // Kept inactive while its ConnectionSystem is set, so it first shows the state left by
            // the check.
            indicator.SetActive(false);
            Kit.Set(indicator.AddComponent<OfflineIndicator>(), "connectionSystem", EchoApp.GetSharedSystem<ConnectionSystem>());
            indicator.SetActive(true);
            // The Image being enabled is the indicator showing.
            return indicator.GetComponent<Image>().enabled;
        }

        [Fact]
        public void GuideFindsTheBackendAndHidesTheOfflineIndicator()
        {
            _ = Server;
            StartApp("guide");
            ConnectionUIManager screen = Screen("guide", out _);

            EchoGuide.connection.CheckConnection();
            RunUntil(() => _succeeded == 1);

            Assert.Equal("connectionSuccess", AppTestUtility.Text(screen, "connectionCheckStatusText"));
            Assert.False(OfflineIndicatorShows());
        }

        /// <summary>The Guide first tells the user in a popup; Explore goes straight on to its offline screens.</summary>
        [Theory]
        [InlineData("guide")]
        [InlineData("explore")]
        public void WithoutTheBackendTheCheckFails(string app)
        {
            Server.Stop();
            StartApp(app);
            ConnectionUIManager screen = Screen(app, out Popup popup);

            EchoApp.GetSharedSystem<ConnectionSystem>().CheckConnection();
            // Explore raises the fail at once; the Guide first fills its popup. Either one ends
            // the wait (&& binds tighter than ||).
            RunUntil(() => _failed == 1 || popup != null && AppTestUtility.Text(popup, "popupText") != "");
            if (popup != null)
            {
                Assert.Equal("offlinePopupText", AppTestUtility.Text(popup, "popupText"));
                // The Guide holds the fail event back until the popup is confirmed.
                Assert.Equal(0, _failed);
                popup.Confirm();
            }

            // No frames run after Confirm, so the fail event and status text must follow within
            // Confirm itself.
            Assert.Equal(1, _failed);
            Assert.Equal(0, _succeeded);
            Assert.Equal("connectionFailure", AppTestUtility.Text(screen, "connectionCheckStatusText"));
            Assert.True(OfflineIndicatorShows());
        }
    }
}
