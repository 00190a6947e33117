namespace Photon.Compression {
    public enum IndicatorBit {
        /// <summary>
        /// Single-flag counterpart of IndicatorBits, which adds IsZeroMidMinMax as 2.
        /// </summary>
        None = 0,
        IsZero = 1,
    }
}
