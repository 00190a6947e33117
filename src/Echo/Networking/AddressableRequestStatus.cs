using Echo.Shared.Api;

namespace Echo.Networking
{
    /// <summary>
    /// Progress states also carry a success result, so read result only once isDone is true.
    /// </summary>
    public struct AddressableRequestStatus
    {
        public bool isDone;
        public float percentageComplete;
        public RequestResult result;
        
        public static AddressableRequestStatus CreateError(string reason) 
            => new AddressableRequestStatus { isDone = true, percentageComplete = 1f, result = RequestResult.CreateError(reason) };
        public static AddressableRequestStatus CreateSuccess() 
            => new AddressableRequestStatus { isDone = true, percentageComplete = 1f, result = RequestResult.CreateSuccess() };
        /// <summary>
        /// percentageComplete is passed through unchecked. Finished states always report 1.
        /// </summary>
        public static AddressableRequestStatus CreateProgress(float percentageComplete) 
            => new AddressableRequestStatus { isDone = false, percentageComplete = percentageComplete, result = RequestResult.CreateSuccess() };
    }
}
