/*
 * Holds per-organization settings, an identity color and the play modes it allows, with modes
 * matched by their title-cased enum names.
 */
using System.Collections.Generic;
using System.Globalization;
using Echo.Scenario;

namespace Echo
{
    [System.Serializable]
    public struct OrganizationContent
    {
        public string identityColor;
        public List<string> supportedPlayModes;
        
        public bool SupportsPlayMode(ScenarioPlayMode playMode)
        {
            // A missing list supports no play mode.
            if (supportedPlayModes == null)
                return false;

            string playModeString = GetPlayModeString(playMode);
            return supportedPlayModes.Contains(playModeString);
        }

        public static OrganizationContent Default
        {
            get
            {
                return new OrganizationContent()
                {
                    identityColor = null,
                    supportedPlayModes = new List<string>() { GetPlayModeString(ScenarioPlayMode.GROUP) },
                };
            }
        }

        public static string GetPlayModeString(ScenarioPlayMode playMode)
        {
            // A fixed en-US culture with user overrides off gives the same result on every
            // machine. The name is lowered first because ToTitleCase leaves all-uppercase words
            // unchanged, so GROUP becomes group and then Group.
            var cultureInfo = new CultureInfo("en-US", false);
            var textInfo = cultureInfo.TextInfo;
            return textInfo.ToTitleCase(playMode.ToString().ToLowerInvariant());
        }
    }
}
