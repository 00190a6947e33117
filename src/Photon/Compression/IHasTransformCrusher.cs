/*
 * Contract for objects that expose a TransformCrusher through a property.
 */
namespace Photon.Compression {
    public interface IHasTransformCrusher {
        public TransformCrusher TC { get; }
    }
}
