using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

namespace Echo.Tests.Auth
{
    public class LoginTests : EngineTests
    {
        private LoginUIManager _login;
        private int _succeeded;
        private string _failure;

        /// <summary>The Guide started with its login screen, as its scene opens on it.</summary>
        private void StartGuide()
        {
            StartApp("guide");
            _login = AppTestUtility.GuideScreen<LoginUIManager>(out _);
            _login.onLoginSuccess.AddListener(() => _succeeded++);
            // The last failure message wins; null means none was raised.
            EchoGuide.authentication.OnAuthFail += message => _failure = message;
        }

        /// <summary>What the user types and the login button.</summary>
        private void Submit(string username, string password)
        {
            Kit.Get<TMP_InputField>(_login, "usernameInputField").text = username;
            Kit.Get<TMP_InputField>(_login, "passwordInputField").text = password;
            _login.Submit();
        }

        [Fact]
        public void GuideLogsInOnlineAndLaterOfflineFromItsCache()
        {
            _ = Server;
            StartGuide();
            bool loggedOut = false;
            EchoGuide.authentication.LoggedOut += () => loggedOut = true;

            Submit("guide.demo", "guide-demo-1");
            RunUntil(() => _succeeded == 1);
            Assert.Equal("loginStatusSuccess", AppTestUtility.Text(_login, "loginStatusText"));
            Assert.Equal("Gijs Gids", EchoGuide.authentication.currentUser.name);
            // The online login writes the users cache, which the later offline login reads.
            Assert.True(File.Exists(Path.Combine(DataPath, "users.cache")));

            EchoGuide.authentication.Logout();
            // LoggedOut is raised within Logout; no frames are run.
            Assert.True(loggedOut);
            Assert.False(EchoGuide.authentication.HasAuthenticatedUser);

            AppTestUtility.GoOffline(Server);
            Submit("guide.demo", "guide-demo-1");
            // Offline, the same credentials succeed from the cache, and the organisation comes
            // from the cached user.
            RunUntil(() => _succeeded == 2);
            Assert.Equal("DemoOrganisation", EchoGuide.authentication.currentUser.organization);
        }

        [Theory]
        [InlineData("", "guide-demo-1", "loginStatusMissingUsername", null)]
        [InlineData("guide.demo", "", "loginStatusMissingPassword", null)]
        [InlineData("guide.demo", "wrong", "loginStatusFailure", "Gegevens onjuist")]
        public void AMistakeInTheFormShowsItsStatus(string username, string password, string status, string message)
        {
            _ = Server;
            StartGuide();

            Submit(username, password);
            // Processing shows while the request runs; any other text is the outcome.
            RunUntil(() => AppTestUtility.Text(_login, "loginStatusText") != "loginStatusProcessing");

            Assert.Equal(status, AppTestUtility.Text(_login, "loginStatusText"));
            Assert.Equal(message, _failure);
            // After a failure the button is usable again for another try.
            Assert.True(Kit.Get<UnityEngine.UI.Button>(_login, "loginButton").interactable);
            Assert.False(EchoGuide.authentication.HasAuthenticatedUser);
        }

        [Theory]
        [InlineData(false, "guide-demo-1", "Fout bij verwerken gegevens. Error code 102")]
        [InlineData(true, "wrong", "Gebruikersgegevens ontbreken. Error code 103")]
        public void OfflineTheCacheDecides(bool cached, string password, string message)
        {
            _ = Server;
            StartGuide();
            if (cached)
            {
                // One online login fills the cache, and logging out leaves the cached user for the
                // offline attempt.
                AppTestUtility.LogIn("guide.demo", "guide-demo-1");
                EchoGuide.authentication.Logout();
            }

            AppTestUtility.GoOffline(Server);
            Submit("guide.demo", password);
            RunUntil(() => _failure != null);

            Assert.Equal(message, _failure);
            Assert.Equal("loginStatusFailure", AppTestUtility.Text(_login, "loginStatusText"));
            Assert.False(EchoGuide.authentication.HasAuthenticatedUser);
        }

        [Fact]
        public void GuideClearsTheCacheOfTheOrganisationItLastLoggedInTo()
        {
            _ = Server;
            StartGuide();
            var previous = new UserInOrganization { organization = "OtherOrganisation" };
            EchoGuide.caching.StoreBytesToCache(previous, new byte[] { 1 }, "Models.cache");
            // As if the last login had been to another organisation that has cached files.
            PlayerPrefs.SetString("latestLoggedInOrganisation", previous.organization);

            AppTestUtility.LogIn("guide.demo", "guide-demo-1");

            // A login to a different organisation removes the previous one's whole folder and
            // records the new one.
            Assert.False(EchoGuide.caching.FolderExists(previous, ""));
            Assert.Equal("DemoOrganisation", PlayerPrefs.GetString("latestLoggedInOrganisation"));
        }
    }
}
