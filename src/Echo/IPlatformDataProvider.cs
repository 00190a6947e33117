/*
 * Contract that gives the app type and raises an event once content has loaded.
 */
using System;

namespace Echo {
    public interface IPlatformDataProvider {
        public event Action ContentLoaded;

        public EchoAppType GetAppType();
    }
}
