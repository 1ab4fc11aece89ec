namespace RalveTra
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.contextMenuStrip_Main = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.LaunchtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StoptoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SysSettingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.IPWhiteListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.CloseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.notifyIcon_Main = new System.Windows.Forms.NotifyIcon(this.components);
            this.metroToolTip_ServerStatus = new MetroFramework.Components.MetroToolTip();
            this.dbpanel_Container = new RalveTra.Component.DoubleBufferedPanel();
            this.ucMenu = new RalveTra.UserControls.UcMenu();
            this.dbpanel_Main = new RalveTra.Component.DoubleBufferedPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip_Main.SuspendLayout();
            this.dbpanel_Container.SuspendLayout();
            this.dbpanel_Main.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip_Main
            // 
            this.contextMenuStrip_Main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LaunchtoolStripMenuItem,
            this.StoptoolStripMenuItem,
            this.SettingToolStripMenuItem,
            this.toolStripSeparator1,
            this.CloseToolStripMenuItem});
            this.contextMenuStrip_Main.Name = "contextMenuStrip_Main";
            resources.ApplyResources(this.contextMenuStrip_Main, "contextMenuStrip_Main");
            // 
            // LaunchtoolStripMenuItem
            // 
            this.LaunchtoolStripMenuItem.Name = "LaunchtoolStripMenuItem";
            resources.ApplyResources(this.LaunchtoolStripMenuItem, "LaunchtoolStripMenuItem");
            this.LaunchtoolStripMenuItem.Click += new System.EventHandler(this.LaunchtoolStripMenuItem_Click);
            // 
            // StoptoolStripMenuItem
            // 
            this.StoptoolStripMenuItem.Name = "StoptoolStripMenuItem";
            resources.ApplyResources(this.StoptoolStripMenuItem, "StoptoolStripMenuItem");
            this.StoptoolStripMenuItem.Click += new System.EventHandler(this.StoptoolStripMenuItem_Click);
            // 
            // SettingToolStripMenuItem
            // 
            this.SettingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SysSettingToolStripMenuItem,
            this.IPWhiteListToolStripMenuItem});
            this.SettingToolStripMenuItem.Name = "SettingToolStripMenuItem";
            resources.ApplyResources(this.SettingToolStripMenuItem, "SettingToolStripMenuItem");
            // 
            // SysSettingToolStripMenuItem
            // 
            this.SysSettingToolStripMenuItem.Name = "SysSettingToolStripMenuItem";
            resources.ApplyResources(this.SysSettingToolStripMenuItem, "SysSettingToolStripMenuItem");
            this.SysSettingToolStripMenuItem.Click += new System.EventHandler(this.SysSettingToolStripMenuItem_Click);
            // 
            // IPWhiteListToolStripMenuItem
            // 
            this.IPWhiteListToolStripMenuItem.Name = "IPWhiteListToolStripMenuItem";
            resources.ApplyResources(this.IPWhiteListToolStripMenuItem, "IPWhiteListToolStripMenuItem");
            this.IPWhiteListToolStripMenuItem.Click += new System.EventHandler(this.IPWhiteListToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // CloseToolStripMenuItem
            // 
            this.CloseToolStripMenuItem.Name = "CloseToolStripMenuItem";
            resources.ApplyResources(this.CloseToolStripMenuItem, "CloseToolStripMenuItem");
            this.CloseToolStripMenuItem.Click += new System.EventHandler(this.CloseToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // notifyIcon_Main
            // 
            resources.ApplyResources(this.notifyIcon_Main, "notifyIcon_Main");
            this.notifyIcon_Main.ContextMenuStrip = this.contextMenuStrip_Main;
            this.notifyIcon_Main.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_Main_MouseDoubleClick);
            // 
            // metroToolTip_ServerStatus
            // 
            this.metroToolTip_ServerStatus.Style = MetroFramework.MetroColorStyle.Blue;
            this.metroToolTip_ServerStatus.StyleManager = null;
            this.metroToolTip_ServerStatus.Theme = MetroFramework.MetroThemeStyle.Light;
            // 
            // dbpanel_Container
            // 
            this.dbpanel_Container.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(215)))));
            this.dbpanel_Container.Controls.Add(this.ucMenu);
            this.dbpanel_Container.Controls.Add(this.dbpanel_Main);
            resources.ApplyResources(this.dbpanel_Container, "dbpanel_Container");
            this.dbpanel_Container.Name = "dbpanel_Container";
            this.dbpanel_Container.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSecurityTool_MouseDown);
            // 
            // ucMenu
            // 
            resources.ApplyResources(this.ucMenu, "ucMenu");
            this.ucMenu.Name = "ucMenu";
            this.ucMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSecurityTool_MouseDown);
            // 
            // dbpanel_Main
            // 
            this.dbpanel_Main.BackColor = System.Drawing.Color.White;
            this.dbpanel_Main.Controls.Add(this.label1);
            resources.ApplyResources(this.dbpanel_Main, "dbpanel_Main");
            this.dbpanel_Main.Name = "dbpanel_Main";
            this.dbpanel_Main.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSecurityTool_MouseDown);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.DeepSkyBlue;
            this.label1.Name = "label1";
            // 
            // FormMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.dbpanel_Container);
            this.Name = "FormSecurityTool";
            this.ShadowType = MetroFramework.Forms.MetroFormShadowType.SystemShadow;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSecurityTool_FormClosed);
            this.Load += new System.EventHandler(this.FormSecurityTool_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormSecurityTool_MouseDown);
            this.contextMenuStrip_Main.ResumeLayout(false);
            this.dbpanel_Container.ResumeLayout(false);
            this.dbpanel_Main.ResumeLayout(false);
            this.dbpanel_Main.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_Main;
        private System.Windows.Forms.ToolStripMenuItem SettingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SysSettingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem IPWhiteListToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem CloseToolStripMenuItem;
        private RalveTra.Component.DoubleBufferedPanel dbpanel_Main;
        private MetroFramework.Components.MetroToolTip metroToolTip_ServerStatus;
        private System.Windows.Forms.NotifyIcon notifyIcon_Main;
        private System.Windows.Forms.Label label1;
        private RalveTra.Component.DoubleBufferedPanel dbpanel_Container;
        private RalveTra.UserControls.UcMenu ucMenu;
        private System.Windows.Forms.ToolStripMenuItem LaunchtoolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem StoptoolStripMenuItem;
    }
}
