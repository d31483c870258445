using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// Numbers are explicit, and Invalid is 0, the default of an unset field.
    /// </summary>
    public enum ShapeTypeEnum
    {
        Invalid = 0,
        TenRect = 1,
        TenCyl = 2,
        CompRect = 3,
        CompCyl = 4,
        ThreePtBend = 5,
        SingleMixed = 6,
        DualMixed = 7,
        SingleCant = 8,
        DualCant = 9,
        ShearSand = 10,
        LapShear = 11,
        FourPtBend = 12,
        SpecialGeom = 13
    }

    /// <summary>
    /// Dimensions are in meters. The clamp calculators read Length, Width, Thickness, SpacerWidth
    /// and PoissonsRatio, and write LinearStrainConstant and LinearStressConstant. Those two are
    /// not declared here, so they come from the inherited IRheologyGeometry. ShapeType picks the
    /// equation branch and is read-only.
    /// </summary>
    public interface IElectroForceGeometry : IRheologyGeometry
    {
        /// <summary>
        /// Shape of fixture
        /// </summary>
        ShapeTypeEnum ShapeType { get; }

        /// <summary>
        ///     Length in meters
        /// </summary>
        double Length { get; set; }

        /// <summary>
        ///     Width in meters
        /// </summary>
        double Width { get; set; }

        /// <summary>
        ///     Thickness in meters
        /// </summary>
        double Thickness { get; set; }

        /// <summary>
        ///     Diameter in meters
        /// </summary>
        double Diameter { get; set; }

        /// <summary>
        ///     Spacer Width in meters
        /// </summary>
        double SpacerWidth { get; set; }

        /// <summary>
        ///     Karma Linear Stress Constant in dimensionless form
        /// </summary>
        double LinearStressConstDim { get; set; }

        /// <summary>
        ///     Karma Linear Strain Constant in dimensionless form
        /// </summary>
        double LinearStrainConstDim { get; set; }

        /// <summary>
        /// distance from Loading arm mid height to spacer bottom in meters, manual register in meters
        /// </summary>
        double LoadingGap { get; set; }

        /// <summary>
        /// distance from Air arm mid height to spacer bottom in meters, manual register in meters
        /// </summary>
        double AirGap { get; set; }

        /// <summary>
        ///     Poisson's Ratio
        /// </summary>
        double PoissonsRatio { get; set; }

        /// <summary>
        ///     m^2
        /// </summary>
        double Area { get; }
        
        /// <summary>
        ///     Linkable ScalarBucket for Factors
        /// </summary>
        ScalarBucket FactorsBucket { get; }

        /// <summary>
        ///     Linkable ScalarBucket for Dimension
        /// </summary>
        ScalarBucket DimBucket { get; }

        /// <summary>
        ///     Linkable ScalarBucket for Miscellaneous
        /// </summary>
        ScalarBucket MiscBucket { get; }

        /// <summary>
        ///     Clamp calculation of stress and strain. Normally done by setting dimensions
        /// </summary>
        void UpdateFactors(double deltaLength);

        /// <summary>
        ///     UpdatingFactors
        /// </summary>
        bool UpdatingFactors { get; }
    }
}
