namespace Echo.Shared.Api
{
    public struct CustomerCreationData
    {
        /// <summary>
        /// The Customer Organization name.
        /// </summary>
        public string organization;
        /// <summary>
        /// Db store to check if existence of organization. Currently hardcoded to check for dev env.
        /// </summary>
        public string environment;
        /// <summary>
        /// Template for the Customer Organization, the scenarios blank canvas and configuration.
        /// </summary>
        public string template;
        /// <summary>
        /// First user email of the user that will log in with the organization in the Guide.
        /// </summary>
        public string email;
        /// <summary>
        /// First user name of the user that will log in with the organization in the Guide.
        /// </summary>
        public string firstName;
        /// <summary>
        /// First user last name of the user that will log in with the organization in the Guide.
        /// </summary>
        public string lastName;
        /// <summary>
        /// User password.
        /// </summary>
        public string password;

        /// <summary>
        /// All seven fields must be non-empty. Whitespace-only values still pass.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(organization) && !string.IsNullOrEmpty(environment)
                && !string.IsNullOrEmpty(template) && !string.IsNullOrEmpty(email)
                && !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName)
                && !string.IsNullOrEmpty(password);
        }

        /// <summary>
        /// Fills only environment and template, so the result fails IsValid until organization,
        /// email, both names and password are set.
        /// </summary>
        public static CustomerCreationData CreateDefault()
        {
            return new CustomerCreationData
            {
                environment = "dev",
                template = "empty-template-data"
            };
        }
    }
}
