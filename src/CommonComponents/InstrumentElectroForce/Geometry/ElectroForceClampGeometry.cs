/*
 * Models an ElectroForce clamp geometry. Its dimensions, selectors, factor constants and display
 * flags are held as SuperValue scalars in the base class buckets, and each is read or written
 * under the shared key lock. The instance is built with defaults, or from a metadata helper that
 * parses the shape type, millimetre dimensions and constants into those scalars. The name,
 * geometry mask and calculation type are then derived from the shape. The shape type also picks
 * the Area formula and, through bit masks, which scalars are hidden from printing and display.
 * Factor updates are handed to a clamp calculator chosen from ClampEquationSet and rebuilt when
 * miscellaneous scalars change, and cloning copies the whole scalar pool from another instance of
 * this class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FileExport;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    public partial class ElectroForceClampGeometry : GeometryBase, IElectroForceGeometry, IGeometry
    {
        /// <summary>
        /// Strategy chosen by SetClampCalculator; each calculator receives this geometry and does
        /// the factor math behind UpdateFactors. It is replaced with a new object, not altered,
        /// whenever the equation set may have changed.
        /// </summary>
        private IClampCalculator clampCalculator;
        /// <summary>
        /// Metadata dimensions arrive in millimetres and are stored in metres, e.g. a Length of 25
        /// becomes 0.025.
        /// </summary>
        private const double toMeters = 0.001; // mm to m
        /// <summary>
        /// True only while CopyFrom is copying scalars from another geometry, so code reacting to
        /// the resulting scalar changes can tell a copy from an ordinary edit; it is reset in a
        /// finally block even if the copy throws.
        /// </summary>
        protected bool Cloning { get; set; }
        /// <summary>
        /// Single limits object handed out by Limits on every call; never replaced.
        /// </summary>
        private readonly GeometryLimits _limits = new GeometryLimits();

        /// <summary>
        /// Bit masks per scalar, tested against 1 &lt;&lt; (int)ShapeType in ScalarsMustNotPrint: a
        /// scalar prints for a shape only if the bit at that shape's enum value is set. E.g. for a
        /// shape with value 3 the shape mask is 8, and 20 &amp; 8 is 0, so Diameter is dropped from
        /// printing. The same numbers appear as MaskValue in AdditionalOptionalParameters, so print
        /// and display visibility agree only while both places are changed together.
        /// </summary>
        private readonly Dictionary<Guid, int> _scalarPrintWithShapeType = new Dictionary<Guid, int>()
        {
            {RheologyScalarIds.Length, 8190}, 
            {RheologyScalarIds.Width, 8170}, 
            {RheologyScalarIds.Thickness, 8170},
            {RheologyScalarIds.Diameter, 20},
            {RheologyScalarIds.ClampSpacerThickness, 4096},
            {RheologyScalarIds.LinearStressConstantDim, 8192},
            {RheologyScalarIds.LinearStrainConstantDim, 8192},
        };

        /// <summary>
        /// Default state: invalid, zero dimensions, a special geometry using ElectroForce
        /// equations, and unit factor constants. The values go through the scalar-backed
        /// properties, so they land in the buckets rather than in fields.
        /// </summary>
        public ElectroForceClampGeometry()
        {
            IsValid = false;

            LoadingGap = AirGap = 0;
            PoissonsRatio = 0.4;
            
            Thickness = Diameter = Length = Width = 0;
            LinearStrainConstDim = 1.1111;
            LinearStressConstDim = 1;

            ShapeType = ShapeTypeEnum.SpecialGeom;
            ClampEquationSet = ClampEquationSetEnum.ElectroForce;
            // The mask is derived from ShapeType, so it must be written after ShapeType;
            // SpecialGeom falls to the default branch of setGeomMaskBits and enables all
            // dimensions.
            GeomMaskBits = setGeomMaskBits(ShapeType);

            LinearStrainConstant = 1;
            LinearStressConstant = 1;
            StressConstant = 1;
            StrainConstant = 1;
            ShowPoissonsRatio = true;
            ShowSampleDensity = false;
            ShowInertia = false;
            ShowCompliance = false;
            // Runs last because SetClampCalculator reads ClampEquationSet, which has to be written
            // first; with ElectroForce it picks the base calculator.
            SetClampCalculator();
        }

        /// <summary>
        /// Builds the defaults through this() first, then overwrites them from the metadata;
        /// IsValid takes the result of the parse.
        /// </summary>
        public ElectroForceClampGeometry(ElectroForceMetaHelper metaHelper)
            : this()
        {
            IsValid = parseMetaData(metaHelper);
        }

        protected override void OnDimensionChanged(MultipleEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the calculator so a changed ClampEquationSet takes effect, and recomputes the
        /// mask so it follows the current ShapeType.
        /// </summary>
        protected override void OnMiscellaneousChanged(MultipleEventArgs e)
        {
            SetClampCalculator();
            GeomMaskBits = setGeomMaskBits(ShapeType);
        }

        protected override void OnFactorsChanged(MultipleEventArgs e)
        {
        }

        /// <summary>
        /// Q800 and RSAG2 get their own calculators; every other value, ElectroForce included, gets
        /// the ElectroForce base calculator. A new calculator object is made on each call.
        /// </summary>
        public void SetClampCalculator()
        {
            if (ClampEquationSet == ClampEquationSetEnum.Q800)
            {
                clampCalculator = new Q800ClampCalculator(this);
            }
            else if (ClampEquationSet == ClampEquationSetEnum.RSAG2)
            {
                clampCalculator = new RSAG2ClampCalculator(this);
            }
            else
            {
                // default
                clampCalculator = new ElectroForceClampBaseCalc(this);
            }
        }

        /// <summary>
        /// True only for the span of UpdateFactors, so other code can tell that factor scalars are
        /// being written by an update in progress.
        /// </summary>
        public bool UpdatingFactors { get; protected set; }

        /// <summary>
        /// deltaLength is passed unchanged to the current calculator. The flag is cleared in
        /// finally, so an exception from the calculator cannot leave it stuck at true.
        /// </summary>
        public void UpdateFactors(double deltaLength)
        {
            UpdatingFactors = true;
            try
            {
                clampCalculator.UpdateFactors(deltaLength);
            }
            finally
            {
                UpdatingFactors = false;
            }
        }

        #region IElectroForceGeometry
        /// <summary>
        /// Stored as a short in the miscellaneous bucket and cast back to the enum on read. Every
        /// scalar-backed property below follows the same pattern: lock key, cast the bucket entry
        /// to SuperValue, then get or set it.
        /// </summary>
        public ShapeTypeEnum ShapeType
        {
            get
            {
                lock (key)
                {
                    return (ShapeTypeEnum)((SuperValue)MiscBucket[ElectroForceScalarIds.ShapeTypeEnum]).GetShort();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ElectroForceScalarIds.ShapeTypeEnum]).SetValue((short)value);
                }
            }
        }

        public ClampEquationSetEnum ClampEquationSet
        {
            get
            {
                lock (key)
                {
                    return (ClampEquationSetEnum)((SuperValue)MiscBucket[ElectroForceScalarIds.ClampEquationSet]).GetShort();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ElectroForceScalarIds.ClampEquationSet]).SetValue((short)value);
                }
            }
        }

        /// <summary>
        /// Stored as an int. setGeomMaskBits produces the value from ShapeType in the constructor,
        /// in parseMetaData and on miscellaneous changes.
        /// </summary>
        public GeomMaskDef GeomMaskBits
        {
            get
            {
                lock (key)
                {
                    return (GeomMaskDef)((SuperValue)MiscBucket[ElectroForceScalarIds.ProcedureGeomMaskBits]).GetInt();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ElectroForceScalarIds.ProcedureGeomMaskBits]).SetValue((int)value);
                }
            }
        }

        public double Length
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.Length]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.Length]).SetValue(value);
                }
            }
        }

        public double Width
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.Width]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.Width]).SetValue(value);
                }
            }
        }

        public double Thickness
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.Thickness]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.Thickness]).SetValue(value);
                }
            }
        }

        public double Diameter
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.Diameter]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.Diameter]).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Exposed as SpacerWidth but stored under the ClampSpacerThickness id, which is the id the
        /// print and display masks refer to.
        /// </summary>
        public double SpacerWidth
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.ClampSpacerThickness]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.ClampSpacerThickness]).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Dimension-bucket copies of the linear constants. For SpecialGeom, parseMetaData reads
        /// them from metadata and copies them into the factor-bucket LinearStressConstant and
        /// LinearStrainConstant.
        /// </summary>
        public double LinearStressConstDim
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.LinearStressConstantDim]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.LinearStressConstantDim]).SetValue(value);
                }
            }
        }

        public double LinearStrainConstDim
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.LinearStrainConstantDim]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.LinearStrainConstantDim]).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Dimensionless, so parseMetaData stores it without the millimetre scaling.
        /// </summary>
        public double PoissonsRatio
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)DimBucket[RheologyScalarIds.PoissonsRatio]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)DimBucket[RheologyScalarIds.PoissonsRatio]).SetValue(value);
                }
            }
        }
        #endregion

        #region IClampGeometry
        /// <summary>
        /// Plain auto-properties, not scalars, so the scalar-pool copy in CopyFrom does not carry
        /// them over; parseMetaData sets them in metres, or NaN when the key is missing.
        /// </summary>
        public double LoadingGap { get; set; }
        public double AirGap { get; set; }

        /// <summary>
        /// Cross-sectional area in the stored metre units. It returns NaN for shapes without a
        /// formula and whenever a needed dimension is not positive. Because !(x &gt; 0) is also
        /// true for NaN, missing metadata dimensions give NaN. E.g. a Diameter of 0.01 gives π/4 ×
        /// 0.0001 ≈ 7.854e-5.
        /// </summary>
        public double Area
        {
            get
            {
                switch (ShapeType)
                {
                    case ShapeTypeEnum.TenCyl:
                    case ShapeTypeEnum.CompCyl:
                        if (!(Diameter > 0))
                        {
                            return double.NaN;
                        }
                        return Math.PI / 4 * Diameter * Diameter;
                    case ShapeTypeEnum.TenRect:
                    case ShapeTypeEnum.CompRect:
                        if (!(Width > 0) || !(Thickness > 0))
                        {
                            return double.NaN;
                        }
                        return Width * Thickness;
                    case ShapeTypeEnum.ShearSand:
                        if (!(Width > 0) || !(Length > 0))
                        {
                            return double.NaN;
                        }
                        // Shear sandwich counts Width × Length twice, e.g. 0.01 × 0.02 gives
                        // 0.0004 instead of 0.0002.
                        return 2 * Width * Length;
                    case ShapeTypeEnum.LapShear:
                        if (!(Width > 0) || !(Length > 0))
                        {
                            return double.NaN;
                        }
                        return Width * Length;
                    default:
                        return double.NaN;
                }
            }
        }
        #endregion

        #region IComplexModulusGeom
        public bool FactorsVary
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Stored as an int in the miscellaneous bucket; parseMetaData sets Constant for ShearSand
        /// and LapShear and Linear for every other shape.
        /// </summary>
        public GeometryCalcType CalcType
        {
            get
            {
                lock (key)
                {
                    return (GeometryCalcType)((SuperValue)MiscBucket[ElectroForceScalarIds.CalcType]).GetInt();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ElectroForceScalarIds.CalcType]).SetValue((int)value);
                }
            }
        }

        /// <summary>
        /// Factor-bucket constants. The constructor sets all four to 1, and parseMetaData
        /// overwrites only the linear pair, and only for SpecialGeom.
        /// </summary>
        public double LinearStressConstant
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)FactorsBucket[RheologyScalarIds.LinearStressConstant]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)FactorsBucket[RheologyScalarIds.LinearStressConstant]).SetValue(value);
                }
            }
        }

        public double LinearStrainConstant
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)FactorsBucket[RheologyScalarIds.LinearStrainConstant]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)FactorsBucket[RheologyScalarIds.LinearStrainConstant]).SetValue(value);
                }
            }
        }

        public double StressConstant
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)FactorsBucket[RheologyScalarIds.StressConstant]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)FactorsBucket[RheologyScalarIds.StressConstant]).SetValue(value);
                }
            }
        }

        public double StrainConstant
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)FactorsBucket[RheologyScalarIds.StrainConstant]).GetDouble();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)FactorsBucket[RheologyScalarIds.StrainConstant]).SetValue(value);
                }
            }
        }

        public bool ShowSampleDensity
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)MiscBucket[ScalarIds.ShowSampleFluidDensity]).GetBool();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ScalarIds.ShowSampleFluidDensity]).SetValue(value);
                }
            }
        }

        public bool ShowPoissonsRatio
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)MiscBucket[ScalarIds.ShowSamplePoissonsRatio]).GetBool();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[ScalarIds.ShowSamplePoissonsRatio]).SetValue(value);
                }
            }
        }

        public bool ShowInertia
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)MiscBucket[RheologyScalarIds.ShowInertia]).GetBool();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[RheologyScalarIds.ShowInertia]).SetValue(value);
                }
            }
        }

        public bool ShowCompliance
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)MiscBucket[RheologyScalarIds.ShowCompliance]).GetBool();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[RheologyScalarIds.ShowCompliance]).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Chooses which constant pair is hidden. When true, StressConstant and StrainConstant are
        /// excluded from printing; when false, the linear pair is. parseMetaData sets it true.
        /// </summary>
        public bool ShowLinearConstants
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)MiscBucket[RheologyScalarIds.ShowLinearConstants]).GetBool();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)MiscBucket[RheologyScalarIds.ShowLinearConstants]).SetValue(value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Forwards the change to Events.OnChanged; with no subscriber the null-conditional makes
        /// this a no-op.
        /// </summary>
        private void ScalarChanged(object sender, MultipleEventArgs e)
        {
            Events.OnChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fills the scalars from metadata. ShapeType is written first because the mask, CalcType
        /// and Name are all derived from it. Missing numeric keys store NaN rather than keeping the
        /// constructor defaults.
        /// </summary>
        private bool parseMetaData(ElectroForceMetaHelper metaHelper)
        {
            {
                double doubleValue;
                string stringValue;
                // SpecialGeom survives only when the key is absent. Enum.TryParse, which ignores
                // case here, sets its out value to the enum's default when the text does not
                // parse, so an unreadable name yields the zero-valued shape.
                ShapeTypeEnum shapeType = ShapeTypeEnum.SpecialGeom;
                if (metaHelper.TryGetMetaValue("Shape type enumeration", out stringValue))
                {
                    Enum.TryParse(stringValue, true, out shapeType);
                }
                ShapeType = shapeType;
                GeomMaskBits = setGeomMaskBits(ShapeType);

                ShowLinearConstants = true;

                CalcType = (ShapeType == ShapeTypeEnum.ShearSand || ShapeType == ShapeTypeEnum.LapShear) ? GeometryCalcType.Constant : GeometryCalcType.Linear;

                // Scaled from millimetres: e.g. a Width of 10 becomes 0.01, and a missing Width
                // becomes NaN, which Area then reports as NaN.
                Length = (metaHelper.TryGetMetaValue("Length", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                Width = (metaHelper.TryGetMetaValue("Width", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                Thickness = (metaHelper.TryGetMetaValue("Thickness", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                Diameter = (metaHelper.TryGetMetaValue("Diameter", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                SpacerWidth = (metaHelper.TryGetMetaValue("Spacer", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                LoadingGap = (metaHelper.TryGetMetaValue("LoadingGap", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                AirGap = (metaHelper.TryGetMetaValue("AirGap", out doubleValue)) ? (toMeters * doubleValue) : double.NaN;
                PoissonsRatio = (metaHelper.TryGetMetaValue("Poisson's Ratio", out doubleValue)) ? doubleValue : double.NaN;

                Name = GetNameFromShapeType(ShapeType);

                // make sure these are the same
                if (ShapeType == ShapeTypeEnum.SpecialGeom)
                {
                    // Only special geometries take their linear constants from metadata. The
                    // dimension scalar and the factor scalar get the same value, which is NaN when
                    // the key is absent.
                    LinearStressConstDim = (metaHelper.TryGetMetaValue("Stress constant (linear)", out doubleValue)) ? doubleValue : double.NaN;
                    LinearStrainConstDim = (metaHelper.TryGetMetaValue("Strain constant (linear)", out doubleValue)) ? doubleValue : double.NaN;

                    LinearStressConstant = LinearStressConstDim;
                    LinearStrainConstant = LinearStrainConstDim;
                }

                // No path returns false, so the metadata constructor always marks the geometry
                // valid.
                return true;
            }
        }

        /// <summary>
        /// Looks the name up by the enum's integer value, so list order is the mapping: value 0
        /// gives the first entry. Values outside 0 to 13 give "Unknown".
        /// </summary>
        private string GetNameFromShapeType(ShapeTypeEnum shapeType)
        {
            List<string> names = new List<string>()
            {
                "Invalid / unknown geometry type",
                "Linear Tension Rectangular",
                "Linear Tension Cylindrical",
                "Compression Rectangular",
                "Compression Cylindrical",
                "Three Point Bending",
                "Mixed Clamp Bending Single",
                "Mixed Clamp Bending Dual",
                "Clamped Bending Single",
                "Clamped Bending Dual",
                "Shear Sandwich",
                "Lap Shear",
                "Four Point Bending",
                "Special / user geometry",
            };

            int index = (int)shapeType;
            return (index >= 0 && index < names.Count ? names[index] : "Unknown");
        }

        /// <summary>
        /// Rectangular, bending and shear shapes enable length, width and thickness. Cylindrical
        /// shapes enable length and diameter, and four-point bending adds spacer width. Any
        /// unlisted value, SpecialGeom included, enables all.
        /// </summary>
        private static GeomMaskDef setGeomMaskBits(ShapeTypeEnum shapeType)
        {
            switch(shapeType)
            {
                case ShapeTypeEnum.TenRect:
                case ShapeTypeEnum.CompRect:
                    return GeomMaskDef.Length | GeomMaskDef.Width | GeomMaskDef.Thickness;

                case ShapeTypeEnum.TenCyl:
                case ShapeTypeEnum.CompCyl:
                    return GeomMaskDef.Length | GeomMaskDef.Diameter;

                case ShapeTypeEnum.ThreePtBend:
                case ShapeTypeEnum.SingleMixed:
                case ShapeTypeEnum.DualMixed:
                case ShapeTypeEnum.SingleCant:
                case ShapeTypeEnum.DualCant:
                case ShapeTypeEnum.ShearSand:
                case ShapeTypeEnum.LapShear:
                    return GeomMaskDef.Length | GeomMaskDef.Width | GeomMaskDef.Thickness;

                case ShapeTypeEnum.FourPtBend:
                    return GeomMaskDef.Length | GeomMaskDef.Width | GeomMaskDef.Thickness | GeomMaskDef.SpacerWidth;

                default:
                    return GeomMaskDef.All;
            }
        }

        /// <summary>
        /// False only for ShearSand and LapShear, the same split parseMetaData uses to choose
        /// Constant over Linear.
        /// </summary>
        private static bool IsLinear(ShapeTypeEnum shapeType)
        {
            return (shapeType != ShapeTypeEnum.ShearSand && shapeType != ShapeTypeEnum.LapShear);
        }

        #region IRheologyGeometry
        public double NormalForceFactor { get; set; }
        public double FluidDensityFactor { get; set; }
        public bool FluidInertiaCorrectionRequired
        {
            get
            {
                return false;
            }
        }
        public double Inertia { get; set; }
        public double Mass { get; set; }
        public double Compliance { get; set; }
        public double LowerCompliance { get; set; }
        public double GapTemperatureCompensation { get; set; }
        public bool GapTemperatureCompensationEnabled { get; set; }
        public int GeometryThermalCompMode { get; set; }
        #endregion

        #region IGeometry
        /// <summary>
        /// Exposes the base lock object so callers can lock the same key the property accessors
        /// use.
        /// </summary>
        public object Key
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Set only by the metadata constructor; the parameterless constructor leaves it false.
        /// </summary>
        public bool IsValid { get; private set; }
        public int InvalidGeometryReason { get; set; }

        public string XAMLFileNameExperiment
        {
            get
            {
                lock (key)
                {
                    return "ElectroForceGeometry";
                }
            }
        }

        public string XAMLFileNameGeometry
        {
            get
            {
                lock (key)
                {
                    return "ElectroForceGeometry";
                }
            }
        }

        /// <summary>
        /// Same instance on every call, so all callers share one limits object.
        /// </summary>
        public ILimitsPool Limits
        {
            get
            {
                lock (key)
                {
                    return _limits;
                }
            }
        }

        public string Notes
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)ScalarPool[ScalarIds.Notes]).GetString();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)ScalarPool[ScalarIds.Notes]).SetValue(value);
                }
            }
        }

        /// <summary>
        /// Read without the key lock; Name wraps it under the lock.
        /// </summary>
        public Scalar NameScalar
        {
            get
            {
                return ScalarPool[ScalarIds.Name];
            }
        }

        public string Name
        {
            get
            {
                lock (key)
                {
                    return ((SuperValue)NameScalar).GetString();
                }
            }
            set
            {
                lock (key)
                {
                    ((SuperValue)NameScalar).SetValue(value);
                }
            }
        }

        public InstrumentType InstrumentType
        {
            get
            {
                return InstrumentType.Rheometry;
            }
        }

        public GeometryType Type
        {
            get
            {
                return GeometryType.ElectroForceClamp;
            }
        }

        public double SerialNumber { get; set; }
        public bool ShowSerialNumber { get; set; }

        /// <summary>
        /// Default name and notes are both empty for this geometry.
        /// </summary>
        public string GetDefaultName(IVariablesHandler variablesHandler, IVariablePreferences preferences)
        {
            lock (key)
            {
                return string.Empty;
            }
        }

        public string GetDefaultNotes(IVariablesHandler variablesHandler, IVariablePreferences preferences)
        {
            lock (key)
            {
                return string.Empty;
            }
        }

        public bool ValueEditableInView(Guid guid, int viewType)
        {
            return true;
        }

        public void CheckLockConsistency(StringBuilder builder, object mainKey)
        { }

        public void OnRelatedScalarChanged(Guid scalarId, ScalarPool scalars)
        { }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// A fresh empty list on each get, so no scalar is forced to print.
        /// </summary>
        public List<Guid> ScalarsMustPrint
        {
            get
            {
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Built fresh on each get. First, each masked dimension is dropped when its bit for the
        /// current shape is clear. Then Compliance and Inertia follow their Show flags,
        /// GeometryMass is always dropped, and one constant pair is dropped depending on
        /// ShowLinearConstants. E.g. with ShowLinearConstants true, AddMustNotPrint receives false
        /// for StressConstant and StrainConstant, so both are added.
        /// </summary>
        public List<Guid> ScalarsMustNotPrint
        {
            get
            {
                var ret = new List<Guid>();
                foreach(Guid scalarId in _scalarPrintWithShapeType.Keys)
                {
                    int mask = _scalarPrintWithShapeType[scalarId];
                    // ShapeType is read again on each loop pass, once per masked scalar.
                    int shapeMask = 1 << ((int)ShapeType);
                    if((mask & shapeMask) == 0)
                    {
                        ret.Add(scalarId);
                    }
                }

                AddMustNotPrint(RheologyScalarIds.Compliance, ShowCompliance, ret);
                AddMustNotPrint(RheologyScalarIds.Inertia, ShowInertia, ret);
                ret.Add(RheologyScalarIds.GeometryMass);

                AddMustNotPrint(RheologyScalarIds.StressConstant, !ShowLinearConstants, ret);
                AddMustNotPrint(RheologyScalarIds.StrainConstant, !ShowLinearConstants, ret);
                AddMustNotPrint(RheologyScalarIds.LinearStressConstant, ShowLinearConstants, ret);
                AddMustNotPrint(RheologyScalarIds.LinearStrainConstant, ShowLinearConstants, ret);

                return ret;
            }
        }

        /// <summary>
        /// Adds the id when its show condition is false, so callers pass the condition under which
        /// the scalar should print, negated where it prints only while a flag is off.
        /// </summary>
        private void AddMustNotPrint(Guid scalarId, bool doShow, List<Guid> mustNotPrint)
        {
            if (!doShow)
            {
                mustNotPrint.Add(scalarId);
            }
        }

        public List<ScalarNameReplacement> ScalarNameReplacements
        {
            get
            {
                return new List<ScalarNameReplacement>();
            }
        }
        #endregion

        #region FastSerialization.IVersionable
        /// <summary>
        /// Serialization version and object type id reported to the base serializer.
        /// </summary>
        public override byte Version
        {
            get
            {
                return 1;
            }
        }

        protected override short ObjectTypeId
        {
            get
            {
                return (short)ObjectTypeIds.Geometry;
            }
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// The new instance starts with constructor defaults, and CopyFrom then overwrites its
        /// scalar pool from this one; both steps run under this geometry's key.
        /// </summary>
        public object Clone()
        {
            lock (key)
            {
                var clone = new ElectroForceClampGeometry();
                clone.CopyFrom(this);
                return clone;
            }
        }
        #endregion

        #region IDeepCopyableFrom<IGeometry>
        /// <summary>
        /// Locks only the destination's key. The as-cast yields null for anything other than this
        /// class, and the copy runs only when the cast succeeded; Cloning brackets the copy and is
        /// reset in finally.
        /// </summary>
        public void CopyFrom(object sourceObj)
        {
            lock (key)
            {
                CheckParameter.ForNull(sourceObj);
                var sourceGeometry = sourceObj as ElectroForceClampGeometry;
                CheckParameter.ForNull(sourceGeometry);
                if (sourceGeometry != null)
                {
                    try
                    {
                        Cloning = true;
                        sourceGeometry.ScalarPool.CopyScalarsTo(ScalarPool);
                    }
                    finally
                    {
                        Cloning = false;
                    }
                }
            }
        }
        #endregion

        #region IScalarsEditable
        /// <summary>
        /// Every scalar is editable and every value is accepted, with an empty message and no range
        /// check.
        /// </summary>
        public bool IsScalarEditable(Guid id, int viewType)
        {
            return true;
        }

        public bool IsValueInRange(Guid id, double value, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
        #endregion

        #region IScalarsPrint
        /// <summary>
        /// Uses the Minimal detail format with the current culture.
        /// </summary>
        public override string ToString()
        {
            return ToString(FileExportDetails.Minimal.ToString(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Format strings are built from FileExportDetails and TextColumnSeparator names. A format
        /// starting with Excluded returns empty text, and the separator is a comma when the format
        /// contains the Comma name, otherwise a tab. E.g. a name of "Lap Shear" with a comma format
        /// gives "Name,Lap Shear\r\n". Only the name line is written at any detail level.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (format.StartsWith(FileExportDetails.Excluded.ToString()))
            {
                return string.Empty;
            }
            char separator = format.Contains(TextColumnSeparator.Comma.ToString()) ? ',' : '\t';
            var builder = new StringBuilder();

            builder.Append("Name");
            builder.Append(separator);
            builder.Append(Name);
            builder.Append("\r\n");

            return builder.ToString();
        }
        #endregion

        /// <summary>
        /// Scalar ids the base class treats as this geometry's dimensions, including the shape and
        /// equation-set selectors as well as the sizes and linear constants; rebuilt on each get.
        /// </summary>
        protected override List<GeometryDimensionInformation> DimensionScalars
        {
            get
            {
                return new List<GeometryDimensionInformation>()
                {
                    new GeometryDimensionInformation {ScalarId = ElectroForceScalarIds.ShapeTypeEnum},
                    new GeometryDimensionInformation {ScalarId = ElectroForceScalarIds.ClampEquationSet},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.Length},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.Width},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.Thickness},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.Diameter},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.ClampSpacerThickness},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.LinearStressConstantDim},
                    new GeometryDimensionInformation {ScalarId = RheologyScalarIds.LinearStrainConstantDim},
                };
            }
        }

        /// <summary>
        /// Display rules: each dimension is shown by a ShapeType mask using the same numbers as
        /// _scalarPrintWithShapeType. StressConstant and StrainConstant are tied to
        /// ShowLinearConstants with Invert, in line with ScalarsMustNotPrint, which drops them when
        /// that flag is true.
        /// </summary>
        protected override List<OptionalParameter> AdditionalOptionalParameters
        {
            get
            {
                return new List<OptionalParameter>()
                {
                    new OptionalParameter {ParameterId = RheologyScalarIds.Length, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true,MaskValue = 8190u},
                    new OptionalParameter {ParameterId = RheologyScalarIds.Width, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true,MaskValue = 8170u},
                    new OptionalParameter {ParameterId = RheologyScalarIds.Thickness, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true,MaskValue = 8170u},
                    new OptionalParameter {ParameterId = RheologyScalarIds.Diameter, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true,MaskValue = 20u},
                    new OptionalParameter {ParameterId = RheologyScalarIds.ClampSpacerThickness, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true, MaskValue = 4096u},

                    new OptionalParameter {ParameterId = RheologyScalarIds.LinearStressConstantDim, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true, MaskValue = 8192u},
                    new OptionalParameter {ParameterId = RheologyScalarIds.LinearStrainConstantDim, ShowParameterId = ElectroForceScalarIds.ShapeTypeEnum, UseMask = true, MaskValue = 8192u},

                    new OptionalParameter {ParameterId = RheologyScalarIds.StressConstant, ShowParameterId = RheologyScalarIds.ShowLinearConstants, Invert = true},
                    new OptionalParameter {ParameterId = RheologyScalarIds.StrainConstant, ShowParameterId = RheologyScalarIds.ShowLinearConstants, Invert = true},
                };
            }
        }
    }
}
