/*
 * Property-name keys for turning voice chat off and for listing muted voices.
 */
namespace Echo {
    public static class GuideVoiceSession {
        public const string DISABLED_PROPERTY_NAME = "VoiceChatDisabled";
        public const string MUTED_VOICES_PROPERTY_NAME = "MutedVoices";
    }
}
