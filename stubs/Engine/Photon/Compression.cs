// Stand-in for the parts of Photon Utilities (Photon.Compression, Photon.Utilities) that src/Photon/Compression uses but does not hold.
using System;

namespace Photon.Compression
{
    /// <summary>Compresses one element (position, rotation or scale); the project only passes it around.</summary>
    [Serializable]
    public class ElementCrusher
    {
        public bool enabled = true;
    }

    /// <summary>A position, rotation and scale crusher for a whole transform.</summary>
    [Serializable]
    public class TransformCrusher
    {
        public ElementCrusher PosCrusher = new ElementCrusher();
        public ElementCrusher RotCrusher = new ElementCrusher();
        public ElementCrusher SclCrusher = new ElementCrusher();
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
    /// <summary>A mask of up to 128 bits.</summary>
    [Serializable]
    public struct FastBitMask128
    {
        private ulong _low;
        private ulong _high;
        private readonly int _bitCount;

        public FastBitMask128(int bitCount)
        {
            _low = 0;
            _high = 0;
            _bitCount = Math.Min(Math.Max(bitCount, 0), 128);
        }

        public int BitCount => _bitCount;

        public bool this[int bit]
        {
            get => bit < 64 ? (_low & (1UL << bit)) != 0 : (_high & (1UL << (bit - 64))) != 0;
            set
            {
                if (bit < 64)
                {
                    _low = value ? _low | 1UL << bit : _low & ~(1UL << bit);
                }
                else
                {
                    _high = value ? _high | 1UL << (bit - 64) : _high & ~(1UL << (bit - 64));
                }
            }
        }

        public bool AllAreZero => _low == 0 && _high == 0;

        public bool AllAreTrue
        {
            get
            {
                for (int bit = 0; bit < _bitCount; bit++)
                {
                    if (!this[bit])
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public void SetAllTrue()
        {
            for (int bit = 0; bit < _bitCount; bit++)
            {
                this[bit] = true;
            }
        }

        public void ClearAll()
        {
            _low = 0;
            _high = 0;
        }
    }
}
