namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    /// <summary>
    ///     Header type: OscType, FreqInsideOfTemp
    /// </summary>
    public enum ELFFileType
    {
        /// <summary>
        /// Values follow declaration order, so reordering changes their numbers.
        /// </summary>
        OscType,
        FreqInsideOfTemp
    }
}
