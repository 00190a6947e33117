/*
 * Callback contract that receives an ElementCrusher when a crusher changes.
 */
namespace Photon.Compression {
    public interface IOnElementCrusherChange {
        public void OnCrusherChange(ElementCrusher ec);
    }
}
