/*
 * Dutch user-facing error templates, each with a {0} placeholder for the matching EchoErrorCode.
 * For example, formatting MISSING_USER_DATA with "103" ends in "Error code 103".
 */
namespace Echo
{
    public static class EchoErrorMessage {
        /// <summary>
        /// This is the only template that puts a line break before the code.
        /// </summary>
        public const string ONLINE_AUTHENTICATION_REQUEST_FAILED = "Fout bij verbinden Probeer opnieuw.\nError code {0}";
        public const string AUTHENTICATION_DATA_PROCESSING_FAILED = "Fout bij verwerken gegevens. Error code {0}";
        public const string MISSING_USER_DATA = "Gebruikersgegevens ontbreken. Error code {0}";
        public const string SAVING_USER_DATA_FAILED = "Fout bij opslaan gebruikersgegevens. Error code {0}";
    }
}
