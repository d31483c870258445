namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    /// <summary>
    ///     Range of valid object type ids, 11392-12287
    /// </summary>
    public enum ObjectTypeIds : short
    {
        /// <summary>
        /// Values are short and must stay unique within the range above.
        /// </summary>
        ResultsFileELF = 11393,
        Geometry = 11394,
        Sample = 11395,
        ResultsFileELFImport = 11396
    }
}
