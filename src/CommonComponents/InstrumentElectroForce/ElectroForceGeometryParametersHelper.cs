/*
 * Lists which scalar quantities this instrument's geometries show as fixed constants, and which
 * optional parameters are tied to show flags. GetConstants returns the same seven entries whatever
 * geometry type is passed in. Three of those entries take their display names from resource
 * strings. OptionalParameters pairs each parameter id with the scalar id of the flag that controls
 * its visibility. Both members build a new list on each call, so a caller can change the returned
 * list without affecting later calls.
 */
using System.Collections.Generic;
using CalroVex.CommonComponents.InstrumentElectroForce.Properties;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    /// <summary>
    /// Supplies instrument-specific constant and optional-parameter lists to the shared geometry
    /// parameter base class.
    /// </summary>
    class ElectroForceGeometryParametersHelper : GeometryParametersHelperBase
    {
        #region Overrides of GeometryParametersHelperBase

        /// <summary>
        /// Every geometry type gets the same seven constants in this order, because the
        /// geometryType argument does not change what is built.
        /// </summary>
        public override List<GeometryDimensionInformation> GetConstants(GeometryType geometryType)
        {
            // Only compliance, inertia and geometry mass set OverriddenName. The rotational and
            // linear stress and strain constants leave it unset.
            return new List<GeometryDimensionInformation>
                       {
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.Compliance, OverriddenName = Resources.UpperCompliance },
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.Inertia, OverriddenName = Resources.GeometryInertia },
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.GeometryMass, OverriddenName = Resources.UpperGeometryMass },
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.StressConstant},
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.StrainConstant},
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.LinearStressConstant},
                           new GeometryDimensionInformation { ScalarId = RheologyScalarIds.LinearStrainConstant}
                       };
        }

        /// <summary>
        /// The getter builds a new list of fourteen pairs each time it is read, rather than
        /// returning a cached list.
        /// </summary>
        public override List<OptionalParameter> OptionalParameters
        {
            get
            {
                // Some flags are shared. Both linear constants point at ShowLinearConstants and
                // both rotational constants point at ShowRotationalConstants, so each pair is tied
                // to a single visibility flag.
                return new List<OptionalParameter>
                                 {
                                     new OptionalParameter { ParameterId = RheologyScalarIds.Inertia, ShowParameterId = RheologyScalarIds.ShowInertia},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.Compliance, ShowParameterId = RheologyScalarIds.ShowCompliance},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.LinearStressConstant, ShowParameterId = RheologyScalarIds.ShowLinearConstants},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.LinearStrainConstant, ShowParameterId = RheologyScalarIds.ShowLinearConstants},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.StressConstant, ShowParameterId = RheologyScalarIds.ShowRotationalConstants},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.StrainConstant, ShowParameterId = RheologyScalarIds.ShowRotationalConstants},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.GapTemperatureCompensation, ShowParameterId = RheologyScalarIds.ShowGapTemperatureCompensation},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.NormalForceFactor, ShowParameterId = RheologyScalarIds.ShowNormalForceFactor},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.FluidDensityFactor, ShowParameterId = RheologyScalarIds.ShowFluidDensityConstant},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.Disposable, ShowParameterId = RheologyScalarIds.ShowDisposable},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.SerialNumber, ShowParameterId = RheologyScalarIds.ShowSerialNumber},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.Gap, ShowParameterId = RheologyScalarIds.ShowGap},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.GeometryCupOutsideDiameter, ShowParameterId = RheologyScalarIds.ShowOutsideCupDiameter},
                                     new OptionalParameter { ParameterId = RheologyScalarIds.DrumDiameter, ShowParameterId = RheologyScalarIds.ShowDrumDiameter}
                                 };
            }
        }

        #endregion
    }
}
