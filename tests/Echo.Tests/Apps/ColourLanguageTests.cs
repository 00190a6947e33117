using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests.Apps
{
    public class ColourLanguageTests : EngineTests
    {
        private static readonly Color EchoColour = new Color(1f, 0.5f, 0f);

        /// <summary>A header image in the organisation's colour, and the app's own colour as the scene sets it.</summary>
        private static Image StartGuideWithOrganisationImage()
        {
            StartApp("guide");
            // The app's own colour, which the header must keep when the organisation gives none.
            Kit.Set(EchoGuide.colorPresets, "echoIdentityColor", EchoColour);
            var header = new GameObject("Header", typeof(RectTransform), typeof(Image));
            // Kept inactive while the colour type is set, so SetColorPreset first runs with
            // OrgIdentity.
            header.SetActive(false);
            Kit.Set(header.AddComponent<SetColorPreset>(), "color", ColorPresetSystem.ColorTypes.OrgIdentity);
            header.SetActive(true);
            return header.GetComponent<Image>();
        }

        [Fact]
        public void AfterLoginTheGuideTakesTheOrganisationsColourAndLanguage()
        {
            // Read only for its side effect, before the app starts.
            _ = Server;
            Image header = StartGuideWithOrganisationImage();

            AppTestUtility.LogIn("guide.demo", "guide-demo-1");

            Assert.True(ColorUtility.TryParseHtmlString("#1E88E5", out Color organisation));
            Assert.Equal(organisation, header.color);
            Assert.Equal("1E88E5", EchoGuide.colorPresets.GetOrgColorHex());
            Assert.Equal("nl", LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        [Fact]
        public void WithoutAColourOrAKnownLanguageTheAppKeepsItsOwn()
        {
            string database = Path.Combine(Server.DataFolder, "databases", "echo_demo.json");
            JObject seed = JObject.Parse(File.ReadAllText(database));
            // An empty identity colour and a language the app has no locale for. The seed is
            // rewritten before the app starts and logs in.
            seed["organization_content"]["identityColor"] = "";
            seed["users"][0]["language"] = "fr";
            File.WriteAllText(database, seed.ToString());
            Image header = StartGuideWithOrganisationImage();

            AppTestUtility.LogIn("guide.demo", "guide-demo-1");

            Assert.Equal(EchoColour, header.color);
            Assert.Equal("", EchoGuide.colorPresets.GetOrgColorHex());
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        }
    }
}
