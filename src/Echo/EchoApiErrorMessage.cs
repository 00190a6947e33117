/*
 * Constant error-message texts for a user that is not found and for missing credentials.
 */
namespace Echo {

    public static class EchoApiErrorMessage {
        public const string USER_NOT_FOUND = "User not found";
        public const string NO_CREDENTIALS = "No credentials entered";
    }
}
