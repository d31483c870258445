// Stand-in for the third-party ribbon library Divelements.SandRibbon: plain WinForms controls
// with the members that the plug-in's ribbon form sets.
using System.Drawing;
using System.Windows.Forms;

namespace Divelements.SandRibbon
{
	public class SuperToolTip
	{
		public SuperToolTip(string title, string text, Image image, bool showHelp)
		{
		}
	}

	/// <summary>
	/// A ribbon: a strip that shows its tabs' texts across the top and the selected tab below.
	/// </summary>
	public class Ribbon : Control
	{
		public SuperToolTip ApplicationToolTip { get; set; }
		public int ChunkAreaSize { get; set; }
		public Control ToolBar { get; set; }

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int x = 4;
			foreach (Control tab in Controls)
			{
				string text = tab.Text.Replace("&", string.Empty);
				e.Graphics.DrawString(text, Font, SystemBrushes.ControlText, x, 4);
				x += (int)e.Graphics.MeasureString(text, Font).Width + 12;
			}
		}
	}

	public class RibbonTab : Control
	{
		public RibbonTab()
		{
			BackColor = SystemColors.ControlLight;
		}
	}

	/// <summary>
	/// The base of the ribbon's buttons and other items.
	/// </summary>
	public class WidgetBase : Control
	{
	}
}

namespace CalroVex.RibbonSupport
{
	using CalroVex.Utils;
	using Divelements.SandRibbon;

	/// <summary>
	/// Wraps a ribbon widget; its Tag holds the command name.
	/// </summary>
	public class MenuItemSandRibbonWrapper : MenuItemWrapper
	{
		private readonly WidgetBase widget;

		public MenuItemSandRibbonWrapper(WidgetBase widget)
			: base(widget.Tag as string)
		{
			this.widget = widget;
		}

		public override bool Enabled
		{
			get { return widget.Enabled; }
			set { widget.Enabled = value; }
		}

		public override bool Visible
		{
			get { return widget.Visible; }
			set { widget.Visible = value; }
		}
	}
}
