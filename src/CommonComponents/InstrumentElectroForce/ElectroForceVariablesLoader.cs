using System.Reflection;
using System.IO;

using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	/// <summary>
	/// Singleton that loads the scalar and variable definitions once, when the class is first used.
	/// </summary>
	public sealed class ElectroForceVariablesLoader
	{
		#region Constructor
		private ElectroForceVariablesLoader()
		{
			// The rheology definitions are loaded first, because the definitions loaded below are
			// added next to them.
			RheologyDefinitions.Instance.EnsureLoaded();

			Assembly assembly = Assembly.GetExecutingAssembly();

			// The resource name is resolved relative to this type's namespace.
			Stream scalarStream = assembly.GetManifestResourceStream(this.GetType(), "ElectroForceScalars.xml");
			ScalarManager2.Instance.LoadFromResources(scalarStream);
			VariablesManager.Instance.LoadVariables("ElectroForceVariables.xml", "InstrumentElectroForce", assembly, GetType());
		}

		private static readonly ElectroForceVariablesLoader LocalInstance = new ElectroForceVariablesLoader();

		public static ElectroForceVariablesLoader Instance
		{
			get { return LocalInstance; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Calling this is enough to trigger the static initialiser and so the loading in the
		/// constructor.
		/// </summary>
		public void EnsureLoaded()
		{
			// this is a convenience routine
			// any static function on the class will ensure the class is loaded.
			// so just call any method on the class!
		}

		#endregion
	}
}
