namespace Echo.Shared.Api
{
    /// <summary>
    /// Struct that contains the result of a data request.
    /// </summary>
    public struct DataRequestResult<T>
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
        /// The result of the request. Only contains a value if success is true.
        /// </summary>
        public T data;
        
        /// <summary>
        /// error is empty rather than null on success.
        /// </summary>
        public static DataRequestResult<T> CreateSuccess(T result)
        {
            return new DataRequestResult<T>
            {
                success = true,
                error = string.Empty,
                data = result
            };
        }
        
        /// <summary>
        /// data is default(T) on failure, which is null for reference types.
        /// </summary>
        public static DataRequestResult<T> CreateError(string error)
        {
            return new DataRequestResult<T>
            {
                success = false,
                error = error,
                data = default
            };
        }
    }
}
