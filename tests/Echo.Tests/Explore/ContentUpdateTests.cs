using System.Collections.Generic;
using TMPro;
using Xunit;

namespace Echo.Tests.Explore
{
    /// <summary>Downloading the guide's content when the join asks for it.</summary>
    public class ContentUpdateTests : ExploreTests
    {
        private readonly List<ConnectToGuideResult> _results = new List<ConnectToGuideResult>();
        private ExploreContentUIManager _content;
        private ExploreMenuManager _menu;

        /// <summary>The guide offers the seed's model, which Explore has not downloaded: the join asks for the content.</summary>
        private void JoinAndGetAskedForContent()
        {
            StartExplore();
            // Guide offers the seed's model, which Explore has not downloaded.
            Guide.Host(GuideStandIn.RoomProperties(GuideStandIn.SESSION_ID, GuideStandIn.Model));
            _content = Screen<ExploreContentUIManager>(out _menu);
            // The popup that asks for the content lives on this menu, so the menu must be active.
            _menu.gameObject.SetActive(true);
            // As the session id screen's content event opens the content screen.
            EchoExplore.multiplayer.GuideConnectionStatusChanged += result =>
            {
                _results.Add(result);
                // Only a content mismatch opens the content screen.
                if (result == ConnectToGuideResult.CONTENT_MISMATCH)
                {
                    _content.OnContentNeedsUpdate();
                }
            };
            ConnectToCloud();
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(GuideStandIn.SESSION_ID);
            // The popup opens before its text is filled in, so the wait covers both.
            RunUntil(() => _menu.defaultPopup.IsOpened && Kit.Get<TMP_Text>(_menu.defaultPopup, "popupText").text != "");
        }

        [Fact]
        public void AcceptedUpdateDownloadsTheContentAndTheSessionCanBeJoined()
        {
            JoinAndGetAskedForContent();
            bool completed = false;
            _content.onContentUpdateComplete.AddListener(() => completed = true);
            // Read before confirming, while the popup still shows the request.
            string prompt = Kit.Get<TMP_Text>(_menu.defaultPopup, "popupText").text;

            _menu.defaultPopup.Confirm();
            RunUntil(() => completed, 30);
            // The first join was refused; with the content in place a second one succeeds.
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(GuideStandIn.SESSION_ID);
            // Two players: the guide and Explore.
            RunUntil(() => Guide.Players == 2);

            // The prompt holds untranslated keys with the download size in MB between them.
            Assert.StartsWith("contentPopupTextRequirement\ncontentPopupTextFilesize", prompt);
            Assert.EndsWith(" MB.\ncontentPopupTextConfirmation", prompt);
            Assert.Equal("contentStatusCompleted", Kit.Get<TMP_Text>(_content, "contentLoadStatusText").text);
            Assert.Equal(new[] { ConnectToGuideResult.CONTENT_MISMATCH, ConnectToGuideResult.SUCCESS }, _results);
        }

        [Fact]
        public void DeclinedUpdateDownloadsNothingAndTheJoinIsStillRefused()
        {
            JoinAndGetAskedForContent();
            bool declined = false;
            _content.onContentUpdateDecline.AddListener(() => declined = true);

            _menu.defaultPopup.Cancel();
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(GuideStandIn.SESSION_ID);
            // The second result belongs to the retried join.
            RunUntil(() => _results.Count == 2);

            Assert.True(declined);
            Assert.Equal(ConnectToGuideResult.CONTENT_MISMATCH, _results[1]);
            // Only the guide is in the session.
            Assert.Equal(1, Guide.Players);
        }
    }
}
