using System;
using Xunit;

namespace Echo.Tests
{
    public class LicenseUITests : EngineTests
    {
        [Fact]
        public void AnInactiveLicenceShowsTheExpiredPopup()
        {
            StartApp("guide");
            // The activation panel starts hidden.
            LicenseUIManager license = AppTestUtility.LicenceScreen("guide", out Popup popup, screen => screen.licenseActivationObject.SetActive(false));

            // What LicenseSystem's check reports for a licence that is found but no longer active (the stand-in licence
            // server refuses every key, so it is raised here).
            Kit.Get<Action<string>>(EchoGuide.licensing, "onLicenseCheckFail")("Current license is not active.");

            Assert.True(popup.IsOpened);
            Assert.False(license.licenseActivationObject.activeSelf);
        }
    }
}
