// Stand-in for the parts of Photon Utilities (Photon.Compression, Photon.Utilities) that src/Photon/Compression uses but does not hold.
using System;

namespace Photon.Compression
{
    /// <summary>Compresses one element (position, rotation or scale); the project only passes it around.</summary>
    [Serializable]
    public class ElementCrusher
    {
    }

    /// <summary>A position, rotation and scale crusher for a whole transform; the project only passes it around.</summary>
    [Serializable]
    public class TransformCrusher
    {
    }
}

namespace Photon.Compression.Internal
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public class PackSupportedTypesAttribute : Attribute
    {
        public readonly Type supportedType;

        public PackSupportedTypesAttribute(Type supportedType)
        {
            this.supportedType = supportedType;
        }
    }
}

namespace Photon.Utilities
{
    /// <summary>A mask of up to 128 bits; the project only passes it around.</summary>
    [Serializable]
    public struct FastBitMask128
    {
    }
}
