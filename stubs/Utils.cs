// Stand-in for the host application's framework: CalroVex.Utils and
// CalroVex.PublicInterfaces.Utils.Enums, with the members that the plug-in and the example call.
using System;

namespace CalroVex.Utils
{
	public static class MainApp
	{
		/// <summary>
		/// The running host application; the example sets it.
		/// </summary>
		public static object App { get; set; }
	}

	public interface ICmdConsumer
	{
		bool TweakMenuItem(MenuItemWrapper mi);
		bool HandleCmd(MenuItemWrapper mi);
	}

	/// <summary>
	/// A menu or ribbon item as the command consumers see it.
	/// </summary>
	public class MenuItemWrapper
	{
		private bool enabled = true;
		private bool visible = true;

		public MenuItemWrapper(string menuCmd)
		{
			MenuCmd = menuCmd;
		}

		public string MenuCmd { get; }

		public virtual bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
	}

	public interface IAppDoc
	{
	}

	public interface IAppViewFactory
	{
	}

	public interface IDocViewApp
	{
		IAppDoc ActiveDoc { get; }
	}

	public interface IVariablesApp
	{
		CalroVex.CommonComponents.Variables.IVariablesHandler VariablesHandler { get; }
	}

	public enum INST_ACCESS
	{
		Offline
	}

	public enum UserLevels
	{
		Operator
	}

	public class ProgressChangeEventArgs : EventArgs
	{
		public ProgressChangeEventArgs(int minimum, int maximum, int value)
		{
			Value = value;
		}

		public int Value { get; }
	}
}

namespace CalroVex.PublicInterfaces.Utils.Enums
{
	public enum NotificationLevel
	{
		Info,
		Warning,
		Error
	}
}
