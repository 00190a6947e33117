namespace Echo.Shared.Api
{
    /// <summary>
    /// Update structure for the multiple web request operation.
    /// </summary>
    public struct MultipleRequestStatus
    {
        /// <summary> Whether the web request has succeeded and all files are downloaded. </summary>
        public bool isDone;
        /// <summary> How many requests have been completed. </summary>
        public int resultCount;
        /// <summary> Total amount of requests. </summary>
        public int totalCount;
        /// <summary> Result of the operation. </summary>
        public RequestResult result;

        /// <summary>
        /// This is a progress update despite the name, since isDone stays false. Only CreateError
        /// and CreateFinished end the operation.
        /// </summary>
        public static MultipleRequestStatus CreateSuccess(int resultCount, int totalCount)
        {
            return new MultipleRequestStatus
            {
                isDone = false,
                resultCount = resultCount,
                totalCount = totalCount,
                result = RequestResult.CreateSuccess()
            };
        }

        public static MultipleRequestStatus CreateError(int resultCount, int totalCount, string error)
        {
            return new MultipleRequestStatus
            {
                isDone = true,
                resultCount = resultCount,
                totalCount = totalCount,
                result = RequestResult.CreateError(error)
            };
        }
        
        /// <summary>
        /// Only a null message means success. An empty string still produces an error result.
        /// </summary>
        public static MultipleRequestStatus CreateFinished(int resultCount, int totalCount, string errorMessage)
        {
            return new MultipleRequestStatus
            {
                isDone = true,
                resultCount = resultCount,
                totalCount = totalCount,
                result = errorMessage != null ? RequestResult.CreateError(errorMessage) : RequestResult.CreateSuccess()
            };
        }

        /// <summary>
        /// A finished, successful 0/0 status for when there is nothing to download.
        /// </summary>
        public static MultipleRequestStatus CreateEmpty()
        {
            return CreateFinished(0, 0, null);
        }
    }
}
