namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// C# does not support multiple inheritance
    /// http://en.wikipedia.org/wiki/Multiple_inheritance   
    /// encapsulate the class that needs multiple inheritance. 
    /// You don't need to add the concept of Multiple Inheritance to C# or C++ at all!
    /// </summary>
    public interface IClampCalculator
    {
        /// <summary>
        /// Clamp calculation of stress and strain
        /// </summary>
        void UpdateFactors(double deltaLength);
    }
}
