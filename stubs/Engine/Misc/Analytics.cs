// Stand-in for UnityEngine.Analytics.AnalyticsSessionInfo (Unity Analytics): a session id drawn once per run.
namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        public static long sessionId { get; } = System.Random.Shared.NextInt64(1, long.MaxValue);
    }
}
