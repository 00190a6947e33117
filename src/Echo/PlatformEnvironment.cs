/*
 * Serializable API endpoint settings: a base URL and a subscription key.
 */
using System;

namespace Echo {
    [Serializable]
    public struct PlatformEnvironment {
        public string apiUrl;
        public string subscriptionKey;
    }
}
