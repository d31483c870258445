namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    ///     Available Clamp Calculator Equation Sets
    /// </summary>
    public enum ClampEquationSetEnum
    {
        /// <summary>
        /// Values follow declaration order, so ElectroForce is 0.
        /// </summary>
        ElectroForce,
        Q800,
        RSAG2
    }
}
