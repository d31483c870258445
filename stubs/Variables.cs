// Stand-in for the host application's framework: CalroVex.CommonComponents.Variables (the
// variables that results columns hold, with names and units), with the members that the plug-in
// and the example call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.Variables
{
	public class VariableConstants
	{
		public static readonly Guid AngularFrequency = new Guid("683E4671-9EA7-58D4-AA8B-47DB895F5522");
		public static readonly Guid Compliance = new Guid("41A30CBD-0846-5D98-BA82-E7532340A98E");
		public static readonly Guid DDoublePrime = new Guid("02E9977C-D0E1-5C60-9820-17A47B1E3887");
		public static readonly Guid DPrime = new Guid("7007A508-E87F-5A3B-96F5-88199E49D347");
		public static readonly Guid DStar = new Guid("B1273980-CE05-5D22-86DB-95C2D7340367");
		public static readonly Guid Delta = new Guid("ED3BF79D-9B04-5D14-91FB-538BE70D9F88");
		public static readonly Guid EDoublePrime = new Guid("1CC27572-73B0-5E80-83DB-755042E01C15");
		public static readonly Guid EPrime = new Guid("EA6918D6-C5E7-5FB7-B1C1-FE5A9DA32A5E");
		public static readonly Guid EStar = new Guid("B1E1763E-7DA4-5768-9D05-826BBFECD0EF");
		public static readonly Guid EtaDoublePrime = new Guid("19F71386-00A0-5052-A531-12228FAB03F5");
		public static readonly Guid EtaPrime = new Guid("FF6BA7E0-C975-52DF-905D-7832EFF68BD3");
		public static readonly Guid EtaStar = new Guid("0CBAA71A-E6BE-593B-A5FE-2F2A43E70261");
		public static readonly Guid ExperimentTimeSeconds = new Guid("0F19585F-8BA5-5D39-A798-30986CE4A0AC");
		public static readonly Guid ExtensionalCompliance = new Guid("CC29106F-77EF-5E22-97F5-C8237403B9C5");
		public static readonly Guid ExtensionalModulus = new Guid("A63F26B3-3295-581C-BF06-3878590568DF");
		public static readonly Guid ExtensionalOscillatoryStrain = new Guid("F26DF3CF-661C-505F-A3E7-27E11714459B");
		public static readonly Guid ExtensionalOscillatoryStress = new Guid("3C4CDDB0-C1F8-5451-88ED-D9C488F93418");
		public static readonly Guid Frequency = new Guid("291ADA15-6CB6-5106-A948-B72036A9C791");
		public static readonly Guid GDoublePrime = new Guid("06383427-069E-5589-B048-6DDD07BE320A");
		public static readonly Guid GPrime = new Guid("AA27FE01-FC03-5621-A32F-DEC81AFD64DB");
		public static readonly Guid GStar = new Guid("3EFC0ABF-C9C6-5729-90FC-390E29770B77");
		public static readonly Guid GStarOverSinDelta = new Guid("30AC8A1B-3BCD-541C-8F1D-321BC9BDBA40");
		public static readonly Guid GStarSinDelta = new Guid("B191AB88-034F-50B9-8454-31C3BEBDED12");
		public static readonly Guid JDoublePrime = new Guid("8689D697-D541-5B82-876B-5804EC543656");
		public static readonly Guid JPrime = new Guid("EA8D6D72-2AF2-58AF-9053-DB2BE9E36833");
		public static readonly Guid JStar = new Guid("9CF0C711-28B9-5D18-8D86-1E4DCDAA7263");
		public static readonly Guid Modulus = new Guid("E288A753-163B-52D0-AE2B-C3E2EA7BD9ED");
		public static readonly Guid OneOverK = new Guid("AB2E4A38-1507-52DE-8F50-BF25D121B66D");
		public static readonly Guid OscillatoryStrain = new Guid("17CB86B8-0A6D-579B-87AD-4E3D9846E29D");
		public static readonly Guid OscillatoryStrainRate = new Guid("3C941CD2-ECEC-5E42-80BE-069DAACA3666");
		public static readonly Guid OscillatoryStress = new Guid("13857BFE-14AF-5A72-A03A-A6F2FB3D71CD");
		public static readonly Guid RecoverableCompliance = new Guid("6FF6CB00-E794-550A-B577-5FAA12252E6B");
		public static readonly Guid RecoverableExtensionalCompliance = new Guid("A6B37A53-96A8-51CB-9B08-25BAAA039D11");
		public static readonly Guid TanDelta = new Guid("0C781ED5-0B8F-59C4-84E1-9D88A86C7ECB");
		public static readonly Guid Temperature = new Guid("4216DC79-15AD-5BC8-8599-7359C0D56E00");
	}

	public class ScalarIds
	{
		public static readonly Guid GraphLegendFileName = new Guid("CD2E2BBF-2EA6-55AF-B506-8CC6F0E96E75");
		public static readonly Guid Name = new Guid("FB65E7CC-8F18-563C-BABD-703FF820B74E");
		public static readonly Guid Notes = new Guid("07F7D8D0-2848-5A44-935E-815221A1A162");
		public static readonly Guid HideSampleMergeZones = new Guid("3A417A15-5457-58F8-AA51-E55DDE3C3B8E");
		public static readonly Guid ShowSampleFluidDensity = new Guid("72F44838-7492-5BEC-80E8-E9751D61C383");
		public static readonly Guid ShowSamplePoissonsRatio = new Guid("45608FE2-C2FE-5509-8CEF-028052B3E25C");
	}

	internal static class SampleScalarIds
	{
		internal static readonly Guid SampleOperator = new Guid("30A2C1A5-BA1C-5C89-948B-9CA0924CD08A");
		internal static readonly Guid SampleProject = new Guid("143B5058-54F1-53B1-980D-D6032F6BC8BB");
		internal static readonly Guid SampleFileName = new Guid("3821DF61-9426-5B98-B9B5-3D8691102895");
		internal static readonly Guid UserScalars = new Guid("5E0C7D31-9A4B-4F2E-8C61-7B3D2A9E4F10");
	}

	public interface IVariablePreferences
	{
	}

	public interface IVariablesHandler
	{
		IVariablePreferences VariablePreferences { get; }
	}

	public interface IVariableDisplay
	{
		string Format(double value, IVariablePreferences preferences, object context);
		string GetCurrentUnits(IVariablePreferences preferences);
	}

	public class Variable : IVariableDisplay
	{
		internal Variable(Guid id, string name, string units)
		{
			Id = id;
			Name = name;
			Units = units;
		}

		public Guid Id { get; }
		public string Name { get; }
		public string Units { get; }
		public string TypeId => Id.ToString();

		public string Format(double value, IVariablePreferences preferences, object context)
		{
			return value.ToString("G5", CultureInfo.CurrentCulture);
		}

		public string GetCurrentUnits(IVariablePreferences preferences)
		{
			return Units;
		}
	}

	public class VariablesManager
	{
		private readonly Dictionary<Guid, Variable> variables = new Dictionary<Guid, Variable>();

		public static VariablesManager Instance { get; } = new VariablesManager();

		public Variable FindVariable(Guid id)
		{
			variables.TryGetValue(id, out Variable variable);
			return variable;
		}

		internal void Register(Guid id, string name, string units)
		{
			variables[id] = new Variable(id, name, units);
		}

		/// <summary>
		/// Reads the &lt;Variable Id="..." Name="..." Units="..."/&gt; elements of the resource
		/// resourceName beside type in assembly.
		/// </summary>
		public void LoadVariables(string resourceName, string componentName, Assembly assembly, Type type)
		{
			using (Stream stream = assembly.GetManifestResourceStream(type, resourceName))
			{
				if (stream == null)
				{
					throw new FileNotFoundException("No resource " + resourceName + " in " + componentName);
				}
				var doc = new XmlDocument();
				doc.Load(stream);
				foreach (XmlElement e in doc.GetElementsByTagName("Variable"))
				{
					Register(new Guid(e.GetAttribute("Id")), e.GetAttribute("Name"), e.GetAttribute("Units"));
				}
			}
		}

		/// <summary>
		/// Defines a variable with the name and units of a defined scalar.
		/// </summary>
		public void AddVariableFromScalar(Guid scalarId)
		{
			ScalarManager2.ScalarDefinition definition = ScalarManager2.Instance.Find(scalarId);
			if (definition != null)
			{
				Register(scalarId, definition.Name, definition.Units);
			}
		}
	}
}
