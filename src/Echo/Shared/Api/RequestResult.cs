namespace Echo.Shared.Api
{
    /// <summary>
    /// Struct that contains the result of a request.
    /// </summary>
    public struct RequestResult
    {
        /// <summary>
        /// Returns false when there has been an error.
        /// </summary>
        public bool success;
        /// <summary>
        /// Contains the error message when there has been an error.
        /// </summary>
        public string error;

        /// <summary>
        /// error is empty, not null, on success.
        /// </summary>
        public static RequestResult CreateSuccess()
        {
            return new RequestResult
            {
                success = true,
                error = string.Empty
            };
        }
        
        public static RequestResult CreateError(string error)
        {
            return new RequestResult
            {
                success = false,
                error = error
            };
        }
    }
}
