using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Echo.Tests
{
    public class LicenseUITests : EngineTests
    {
        [Fact]
        public void AnInactiveLicenceShowsTheExpiredPopup()
        {
            StartApp("guide");
            Kit.Add<EventSystem>(null);
            GuideMenuPage page = Kit.Menu<GuideMenuManager, GuideMenuPage>(out GuideMenuManager menu);
            LicenseUIManager license = Kit.Add<LicenseUIManager>(page);
            foreach (GameObject panel in new[] { license.licenseCheckObject, license.licenseActivationObject })
            {
                panel.AddComponent<CanvasGroup>();
                panel.AddComponent<FadeableElement>();
            }

            // The activation panel starts hidden.
            license.licenseActivationObject.SetActive(false);
            menu.gameObject.SetActive(true);

            // What LicenseSystem's check reports for a licence that is found but no longer active (the stand-in licence
            // server refuses every key, so it is raised here).
            Kit.Get<Action<string>>(EchoGuide.licensing, "onLicenseCheckFail")("Current license is not active.");

            Assert.True(menu.defaultPopup.IsOpened);
            Assert.False(license.licenseActivationObject.activeSelf);
        }
    }
}
