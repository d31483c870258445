/*
 * Hosts an ElectroForce ribbon with a single Home tab on a Windows Forms form and routes ribbon
 * commands. item_Activate wraps an activated widget that carries a Tag and offers it to
 * ElectroForceCmdHandler first. Only when that handler reports the command unhandled does it go to
 * the main application's command consumer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Divelements.SandRibbon;
using CalroVex.RibbonSupport;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    public class ElectroforceRibbon : Form
    {
        #region WinForm Members
        private IContainer components;
        public Ribbon ribbonElectroForce;
        private RibbonTab ribbonTabHome;
        #endregion

        #region Public Methods

        public ElectroforceRibbon()
        {
            InitializeComponent();
        }

        private void item_Activate(object sender, EventArgs e)
        {
            // Widgets without a Tag are ignored, so only tagged items reach either handler.
            if (sender is WidgetBase widget && widget.Tag != null)
            {
                MenuItemSandRibbonWrapper item = new MenuItemSandRibbonWrapper(widget);    
                // A false return means the ElectroForce handler did not take the command, so it
                // falls through to the application.
                bool bHandled = ElectroForceCmdHandler.Instance.HandleCmd(item);
                if (!bHandled)
                {
                    (MainApp.App as ICmdConsumer).HandleCmd(item);
                }
            }
        }

        #endregion

        #region WinForm Methods
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not on the finalizer path where
            // disposing is false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ribbonElectroForce = new Divelements.SandRibbon.Ribbon();
            this.ribbonTabHome = new Divelements.SandRibbon.RibbonTab();
            this.ribbonElectroForce.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonElectroForce
            // 
            this.ribbonElectroForce.ApplicationToolTip = new Divelements.SandRibbon.SuperToolTip("File", "Click here to see everything you can do with your document.", null, true);
            this.ribbonElectroForce.ChunkAreaSize = 90;
            this.ribbonElectroForce.Controls.Add(this.ribbonTabHome);
            this.ribbonElectroForce.Location = new System.Drawing.Point(0, 0);
            this.ribbonElectroForce.Name = "ribbonElectroForce";
            this.ribbonElectroForce.Size = new System.Drawing.Size(617, 146);
            this.ribbonElectroForce.TabIndex = 1;
            this.ribbonElectroForce.ToolBar = null;
            // 
            // ribbonTabHome
            // 
            this.ribbonTabHome.Location = new System.Drawing.Point(1, 53);
            this.ribbonTabHome.Name = "ribbonTabHome";
            this.ribbonTabHome.Size = new System.Drawing.Size(615, 90);
            this.ribbonTabHome.TabIndex = 10;
            this.ribbonTabHome.Tag = "HomeTab";
            this.ribbonTabHome.Text = "&Home";
            // 
            // ElectroforceRibbon
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(617, 262);
            this.Controls.Add(this.ribbonElectroForce);
            this.Name = "ElectroforceRibbon";
            this.Text = "ElectroforceRibbon";
            this.ribbonElectroForce.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
        #endregion WinForm Methods
    }
}
