using TMPro;
using UnityEngine;
using Xunit;

namespace Echo.Tests.Auth
{
    /// <summary>The stand-in licence servers refuse every licence: these follow the refusal to the screen.</summary>
    public class LicenceTests : EngineTests
    {
        private LicenseUIManager _licence;
        private Popup _popup;
        private int _failed;

        /// <summary>The app started with its user logged in and the licence screen open (its panels fade).</summary>
        private void StartWithLicenceScreen(string app, string username, string password)
        {
            _ = Server;
            StartApp(app);
            AppTestUtility.LogIn(username, password);
            _licence = AppTestUtility.LicenceScreen(app, out _popup);
            // Subscribed after the screen is built.
            _licence.onLicenseCheckFail.AddListener(() => _failed++);
        }

        [Fact]
        public void GuideAsksForAKeyAndShowsWhyTheKeyWasRefused()
        {
            StartWithLicenceScreen("guide", "guide.demo", "guide-demo-1");

            _licence.CheckLicense();
            RunUntil(() => _failed == 1);
            Assert.Equal("licenseCheckStatusNotFound", _licence.licenseCheckStatusText.text);
            // The panels swap by fading, so activeSelf changes some frames after the fail event.
            RunUntil(() => _licence.licenseActivationObject.activeSelf && !_licence.licenseCheckObject.activeSelf);

            _licence.productKeyInputFields[0].text = "ABCD-EFGH-1234";
            _licence.ActivateLicense();
            // A failed activation raises the same fail event as the check, hence the count of two.
            RunUntil(() => _failed == 2);
            // StartsWith, since more text may follow the key.
            Assert.StartsWith("licenseActivationStatusErrorProductcode", _licence.licenseActivationStatusText.text);
            // The refusal is shown on the screen; the popup stays closed.
            Assert.False(_popup.IsOpened);
        }

        [Fact]
        public void CreateShowsThatTheUsersLicenceWasRefused()
        {
            StartWithLicenceScreen("create", "create.demo", "create-demo-1");

            _licence.CheckLicense();
            RunUntil(() => _failed == 1);

            Assert.Equal("licenseCheckStatusNotFound", _licence.licenseCheckStatusText.text);
            // Create shows the activation error straight after the check, with no key entered.
            Assert.StartsWith("licenseActivationStatusErrorProductcode", _licence.licenseActivationStatusText.text);
        }
    }
}
