/*
 * Error codes held as strings. Each name matches the message template with the same name in
 * EchoErrorMessage.
 */
namespace Echo
{
    public static class EchoErrorCode {
        public const string ONLINE_AUTHENTICATION_REQUEST_FAILED = "101";
        public const string AUTHENTICATION_DATA_PROCESSING_FAILED = "102";
        public const string MISSING_USER_DATA = "103";
        public const string SAVING_USER_DATA_FAILED = "104";
    }
}
