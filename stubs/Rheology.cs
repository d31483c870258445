// Stand-in for the host application's framework: CalroVex.CommonComponents.RheologyGeneral, the
// rheology definitions, samples and geometry parameter lists, with the members that the plug-in
// and the example call.
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.RheologyGeneral
{
	public class RheologyVariableConstants
	{
		public static readonly Guid LinearStrainConstant = new Guid("32F30497-C069-5CC7-A5BC-A0526A7C94C9");
		public static readonly Guid LinearStressConstant = new Guid("09437032-1C19-5CAC-B4D9-70200ECB72D9");
		public static readonly Guid OscAxialDisp = new Guid("9702E0D8-443A-5931-9C99-B7F1F90BB16B");
		public static readonly Guid OscForce = new Guid("5EF51E8A-BD35-51E8-BE96-5B843769C9ED");
		public static readonly Guid StrainConstant = new Guid("CB58157A-BCE5-52F6-9F22-5B5BF9AAAAE1");
		public static readonly Guid StressConstant = new Guid("AACAD1D2-0E79-5FFF-A9AD-E0BEC3714B81");
		public static readonly Guid ZoneIndex = new Guid("CEF6033D-BFCC-506D-B658-5CB294F04035");
	}

	public class RheologyScalarIds
	{
		public static readonly Guid ClampSpacerThickness = new Guid("08C779BB-B645-55DE-8379-4F98A6495413");
		public static readonly Guid Compliance = new Guid("8BFA8146-C3BA-52DA-B7C2-55FADA3EED28");
		public static readonly Guid Diameter = new Guid("07FCDE31-3EEE-5C06-A0F0-F474324D7B7E");
		public static readonly Guid Disposable = new Guid("249F3F80-E01E-54C2-9412-74D2457A9417");
		public static readonly Guid DrumDiameter = new Guid("51DD53B2-3C15-54D2-8ECA-1450CFA19764");
		public static readonly Guid FluidDensityFactor = new Guid("9B2B8973-6B1A-555E-A7F4-DD6EE05669AD");
		public static readonly Guid Gap = new Guid("90DD79BD-7F44-5800-926F-E6BCE9F2C12D");
		public static readonly Guid GapTemperatureCompensation = new Guid("543C1E68-C9F1-5963-A5B3-04B0408DD100");
		public static readonly Guid GeometryCupOutsideDiameter = new Guid("9E7D1C33-AEAB-560F-8750-86B8514D89A7");
		public static readonly Guid GeometryMass = new Guid("3B24766A-12F6-51AF-B37E-120278023FE0");
		public static readonly Guid Inertia = new Guid("BB2A019E-F22A-57F4-B43E-D61FE1AAE2FB");
		public static readonly Guid Length = new Guid("EA68C078-87F1-5788-B275-34FCA9C67DF5");
		public static readonly Guid LinearStrainConstant = new Guid("26E48903-0DEE-5738-8A42-765CB88015A9");
		public static readonly Guid LinearStrainConstantDim = new Guid("8803C658-5F1A-51A9-8D89-032DD491539D");
		public static readonly Guid LinearStressConstant = new Guid("F38AFBB0-4233-5872-B14C-E226138D9E5B");
		public static readonly Guid LinearStressConstantDim = new Guid("E2FD5FB4-6C24-5548-B600-70A70CF63CA0");
		public static readonly Guid NormalForceFactor = new Guid("7AEE3CD9-2DC8-544C-B108-EF7A421097C9");
		public static readonly Guid PoissonsRatio = new Guid("1860F63B-80ED-5AFD-9756-2CF00B947ABF");
		public static readonly Guid SerialNumber = new Guid("DE5AA57E-D93D-55B1-AC95-E043363E145B");
		public static readonly Guid ShowCompliance = new Guid("CB569D64-FDEC-5107-A4A5-306802B178BD");
		public static readonly Guid ShowDisposable = new Guid("1823C2E7-8920-5D0B-9A92-5FCD47430423");
		public static readonly Guid ShowDrumDiameter = new Guid("0AF1C099-1289-500D-910E-797FBF94EDCA");
		public static readonly Guid ShowFluidDensityConstant = new Guid("D005F319-12CE-5B8E-B41D-1272E1E652D2");
		public static readonly Guid ShowGap = new Guid("E43F36C8-7586-5257-B141-3441402E7ED5");
		public static readonly Guid ShowGapTemperatureCompensation = new Guid("DD5EE117-1A1C-5F03-ADD9-48D37E7200A3");
		public static readonly Guid ShowInertia = new Guid("A11F7CCE-C696-5119-99EF-033EA1D0CB85");
		public static readonly Guid ShowLinearConstants = new Guid("00FE92DC-7A0F-5EEF-BDB8-1594AF4B9F27");
		public static readonly Guid ShowNormalForceFactor = new Guid("D80EB51A-4661-5F76-A818-64EBBF1A71D8");
		public static readonly Guid ShowOutsideCupDiameter = new Guid("E955B21C-63B9-5A53-BA24-3571EF169CA1");
		public static readonly Guid ShowRotationalConstants = new Guid("CADB5F27-4B77-5813-8E17-0B5D6820958F");
		public static readonly Guid ShowSerialNumber = new Guid("C9FE4363-F506-5B79-B0CF-C2873914951D");
		public static readonly Guid StrainConstant = new Guid("60F1E05F-2F53-545E-A929-557FFB307C2C");
		public static readonly Guid StressConstant = new Guid("93DAA866-6B81-5CF8-9745-F124E70F0E59");
		public static readonly Guid Thickness = new Guid("72D28C18-A285-53D2-8986-26B89194FBBD");
		public static readonly Guid Width = new Guid("B0DAD099-A3D6-5FB1-8FC9-CF271864AED1");
	}

	/// <summary>
	/// Defines the host's own scalars and variables once.
	/// </summary>
	public sealed class RheologyDefinitions
	{
		public static RheologyDefinitions Instance { get; } = new RheologyDefinitions();

		private RheologyDefinitions()
		{
			ScalarManager2.Instance.Register(RheologyScalarIds.ClampSpacerThickness, "Spacer", "m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.Diameter, "Diameter", "m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.Length, "Length", "m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.LinearStrainConstant, "Linear strain constant", "1/m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.LinearStrainConstantDim, "Linear strain constant (dimensionless)", "", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.LinearStressConstant, "Linear stress constant", "1/m²", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.LinearStressConstantDim, "Linear stress constant (dimensionless)", "", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.PoissonsRatio, "Poisson's ratio", "", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.ShowCompliance, "Show compliance", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(RheologyScalarIds.ShowInertia, "Show inertia", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(RheologyScalarIds.ShowLinearConstants, "Show linear constants", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(RheologyScalarIds.StrainConstant, "Strain constant", "1/m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.StressConstant, "Stress constant", "1/m²", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.Thickness, "Thickness", "m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(RheologyScalarIds.Width, "Width", "m", ValueStorageType.kDouble);
			ScalarManager2.Instance.Register(ScalarIds.HideSampleMergeZones, "Hide sample merge zones", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(ScalarIds.Name, "Name", "", ValueStorageType.kString);
			ScalarManager2.Instance.Register(ScalarIds.Notes, "Notes", "", ValueStorageType.kString);
			ScalarManager2.Instance.Register(ScalarIds.ShowSampleFluidDensity, "Show sample fluid density", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(ScalarIds.ShowSamplePoissonsRatio, "Show sample Poisson's ratio", "", ValueStorageType.kBool);
			ScalarManager2.Instance.Register(SampleScalarIds.SampleOperator, "Operator", "", ValueStorageType.kString);
			ScalarManager2.Instance.Register(SampleScalarIds.SampleProject, "Project", "", ValueStorageType.kString);
			ScalarManager2.Instance.Register(SampleScalarIds.SampleFileName, "File name", "", ValueStorageType.kString);
			VariablesManager.Instance.Register(VariableConstants.AngularFrequency, "Angular frequency", "rad/s");
			VariablesManager.Instance.Register(VariableConstants.DDoublePrime, "D''", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.DPrime, "D'", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.DStar, "D*", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.Delta, "Phase angle", "rad");
			VariablesManager.Instance.Register(VariableConstants.EDoublePrime, "E''", "Pa");
			VariablesManager.Instance.Register(VariableConstants.EPrime, "E'", "Pa");
			VariablesManager.Instance.Register(VariableConstants.EStar, "E*", "Pa");
			VariablesManager.Instance.Register(VariableConstants.ExperimentTimeSeconds, "Time", "s");
			VariablesManager.Instance.Register(VariableConstants.ExtensionalOscillatoryStrain, "Extensional oscillation strain", "");
			VariablesManager.Instance.Register(VariableConstants.ExtensionalOscillatoryStress, "Extensional oscillation stress", "Pa");
			VariablesManager.Instance.Register(VariableConstants.Frequency, "Frequency", "Hz");
			VariablesManager.Instance.Register(VariableConstants.GDoublePrime, "G''", "Pa");
			VariablesManager.Instance.Register(VariableConstants.GPrime, "G'", "Pa");
			VariablesManager.Instance.Register(VariableConstants.GStar, "G*", "Pa");
			VariablesManager.Instance.Register(VariableConstants.JDoublePrime, "J''", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.JPrime, "J'", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.JStar, "J*", "1/Pa");
			VariablesManager.Instance.Register(VariableConstants.OscillatoryStrain, "Oscillation strain", "");
			VariablesManager.Instance.Register(VariableConstants.OscillatoryStress, "Oscillation stress", "Pa");
			VariablesManager.Instance.Register(VariableConstants.TanDelta, "Tan(delta)", "");
			VariablesManager.Instance.Register(VariableConstants.Temperature, "Temperature", "°C");
			VariablesManager.Instance.Register(RheologyVariableConstants.LinearStrainConstant, "Linear strain constant", "1/m");
			VariablesManager.Instance.Register(RheologyVariableConstants.LinearStressConstant, "Linear stress constant", "1/m²");
			VariablesManager.Instance.Register(RheologyVariableConstants.OscAxialDisp, "Oscillation displacement", "m");
			VariablesManager.Instance.Register(RheologyVariableConstants.OscForce, "Oscillation force", "N");
			VariablesManager.Instance.Register(RheologyVariableConstants.StrainConstant, "Strain constant", "1/m");
			VariablesManager.Instance.Register(RheologyVariableConstants.StressConstant, "Stress constant", "1/m²");
			VariablesManager.Instance.Register(RheologyVariableConstants.ZoneIndex, "Zone index", "");
		}

		public void EnsureLoaded()
		{
		}
	}
}

namespace CalroVex.CommonComponents.RheologyGeneral
{
	public interface IParameterInformation
	{
		string Name { get; }
		string Value { get; }
		string Units { get; }
	}

	public class ParameterInformation : IParameterInformation
	{
		public ParameterInformation(string name, string value, string units)
		{
			Name = name;
			Value = value;
			Units = units;
		}

		public string Name { get; }
		public string Value { get; }
		public string Units { get; }

		internal static ParameterInformation FromScalar(Guid id, Scalar scalar, string overriddenName)
		{
			ScalarManager2.ScalarDefinition definition = ScalarManager2.Instance.Find(id);
			return new ParameterInformation(overriddenName ?? definition?.Name ?? id.ToString(), scalar.ToString(),
				definition?.Units ?? string.Empty);
		}
	}

	/// <summary>
	/// A rheology sample: the base sample with Poisson's ratio and the display flags.
	/// </summary>
	public class RheologySample : Sample
	{
		public bool ShowSampleDensity
		{
			get { return ScalarPool[ScalarIds.ShowSampleFluidDensity].GetBool(); }
			set { ScalarPool[ScalarIds.ShowSampleFluidDensity].SetValue(value); }
		}

		public bool ShowPoissonsRatio
		{
			get { return ScalarPool[ScalarIds.ShowSamplePoissonsRatio].GetBool(); }
			set { ScalarPool[ScalarIds.ShowSamplePoissonsRatio].SetValue(value); }
		}

		public double PoissonsRatio
		{
			get { return ScalarPool[RheologyScalarIds.PoissonsRatio].GetDouble(); }
			set { ScalarPool[RheologyScalarIds.PoissonsRatio].SetValue(value); }
		}
	}

	/// <summary>
	/// The sample's parameters as the host's views list them.
	/// </summary>
	public class RheologyFileSampleParameters
	{
		public List<IParameterInformation> GetSampleParameters(RheologySample sample)
		{
			var list = new List<IParameterInformation>();
			if (sample == null)
			{
				return list;
			}
			list.Add(new ParameterInformation("Name", sample.Name, string.Empty));
			list.Add(new ParameterInformation("Operator", sample.Operator, string.Empty));
			list.Add(new ParameterInformation("Project", sample.Project, string.Empty));
			list.Add(new ParameterInformation("Notes", sample.Notes, string.Empty));
			if (sample.ShowPoissonsRatio)
			{
				list.Add(ParameterInformation.FromScalar(RheologyScalarIds.PoissonsRatio, sample.ScalarPool[RheologyScalarIds.PoissonsRatio], null));
			}
			foreach (Guid id in sample.UserScalars.Ids)
			{
				list.Add(ParameterInformation.FromScalar(id, sample.UserScalars[id], null));
			}
			return list;
		}
	}
}

namespace CalroVex.CommonComponents.RheologyGeneral.Geometries
{
	using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

	public interface IRheologyGeometry : IGeometry
	{
		double StrainConstant { get; set; }
		double StressConstant { get; set; }
		double LinearStrainConstant { get; set; }
		double LinearStressConstant { get; set; }
		GeometryCalcType CalcType { get; set; }
	}

	public interface IGeometryTransaction
	{
	}

	public interface ILimitsPool
	{
	}

	public class GeometryLimits : ILimitsPool
	{
	}

	public class ScalarNameReplacement
	{
	}

	public class GeometryDimensionInformation
	{
		public Guid ScalarId { get; set; }
		public string OverriddenName { get; set; }
	}

	/// <summary>
	/// A parameter shown only while its show scalar says so: a flag (Invert reverses it), or with
	/// UseMask the bit of MaskValue at the show scalar's value.
	/// </summary>
	public class OptionalParameter
	{
		public Guid ParameterId { get; set; }
		public Guid ShowParameterId { get; set; }
		public bool UseMask { get; set; }
		public uint MaskValue { get; set; }
		public bool Invert { get; set; }
	}

	public interface IGeometryParametersHelperBase
	{
		List<GeometryDimensionInformation> GetConstants(GeometryType geometryType);
		List<OptionalParameter> OptionalParameters { get; }
	}

	public abstract class GeometryParametersHelperBase : IGeometryParametersHelperBase
	{
		public abstract List<GeometryDimensionInformation> GetConstants(GeometryType geometryType);
		public abstract List<OptionalParameter> OptionalParameters { get; }
	}

	public interface IGeometryParameters
	{
		List<IParameterInformation> GetGeometryParameters(IGeometryParametersHelperBase geometryHelper);
	}

	/// <summary>
	/// Lists the dimensions and constants of a geometry's scalar pool that are shown.
	/// </summary>
	public class RheologyFileGeometryParameters
	{
		public List<IParameterInformation> GetGeometryParameters(ScalarPool pool, GeometryType geometryType,
			List<GeometryDimensionInformation> dimensions, List<OptionalParameter> additionalOptionalParameters,
			List<GeometryDimensionInformation> additionalConstants, IGeometryParametersHelperBase helper)
		{
			var items = new List<GeometryDimensionInformation>(dimensions);
			items.AddRange(helper.GetConstants(geometryType));
			items.AddRange(additionalConstants);
			var optional = new List<OptionalParameter>(helper.OptionalParameters);
			optional.AddRange(additionalOptionalParameters);

			var list = new List<IParameterInformation>();
			foreach (GeometryDimensionInformation item in items)
			{
				Scalar scalar = pool.Find(item.ScalarId);
				if (scalar != null && optional.FindAll(p => p.ParameterId == item.ScalarId).TrueForAll(p => isShown(pool, p)))
				{
					list.Add(ParameterInformation.FromScalar(item.ScalarId, scalar, item.OverriddenName));
				}
			}
			return list;
		}

		private static bool isShown(ScalarPool pool, OptionalParameter parameter)
		{
			Scalar show = pool.Find(parameter.ShowParameterId);
			if (show == null)
			{
				return false;
			}
			if (parameter.UseMask)
			{
				int bit = Convert.ToInt32(show.RawValue);
				return bit >= 0 && bit < 32 && (parameter.MaskValue & (1u << bit)) != 0;
			}
			return show.GetBool() != parameter.Invert;
		}
	}
}
