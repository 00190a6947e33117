/*
 * Callback that receives a 128-bit ready mask and a flag telling whether all are ready.
 */
using Photon.Compression.Internal;
using Photon.Utilities;

namespace Photon.Compression {
    public interface IPackObjOnReadyChange {
        public void OnPackObjReadyChange(FastBitMask128 readyMask, bool AllAreReady);
    }
}
