namespace RalveTra.UserControls
{
    partial class UcMenu
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.btn_SysLog = new System.Windows.Forms.Button();
            this.btn_IPWhiteList = new System.Windows.Forms.Button();
            this.btn_About = new System.Windows.Forms.Button();
            this.btn_Settings = new System.Windows.Forms.Button();
            this.btn_CardReader = new System.Windows.Forms.Button();
            this.btn_GoBack = new System.Windows.Forms.Button();
            this.flpanel_Menu = new System.Windows.Forms.FlowLayoutPanel();
            this.flpanel_Menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_SysLog
            // 
            this.btn_SysLog.BackColor = System.Drawing.Color.Transparent;
            this.btn_SysLog.FlatAppearance.BorderSize = 0;
            this.btn_SysLog.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0, 106, 215);
            this.btn_SysLog.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Orange;
            this.btn_SysLog.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_SysLog.Image = global::RalveTra.Properties.Resources.icon_menu_SysLog;
            this.btn_SysLog.Location = new System.Drawing.Point(0, 259);
            this.btn_SysLog.Margin = new System.Windows.Forms.Padding(0);
            this.btn_SysLog.Name = "btn_SysLog";
            this.btn_SysLog.Size = new System.Drawing.Size(51, 51);
            this.btn_SysLog.TabIndex = 5;
            this.btn_SysLog.UseVisualStyleBackColor = false;
            this.btn_SysLog.Click += new System.EventHandler(this.btn_SysLog_Click);
            // 
            // btn_IPWhiteList
            // 
            this.btn_IPWhiteList.BackColor = System.Drawing.Color.Transparent;
            this.btn_IPWhiteList.FlatAppearance.BorderSize = 0;
            this.btn_IPWhiteList.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0, 106, 215);
            this.btn_IPWhiteList.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Orange;
            this.btn_IPWhiteList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_IPWhiteList.Image = global::RalveTra.Properties.Resources.icon_menu_IPWhiteList;
            this.btn_IPWhiteList.Location = new System.Drawing.Point(0, 208);
            this.btn_IPWhiteList.Margin = new System.Windows.Forms.Padding(0);
            this.btn_IPWhiteList.Name = "btn_IPWhiteList";
            this.btn_IPWhiteList.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.btn_IPWhiteList.Size = new System.Drawing.Size(51, 51);
            this.btn_IPWhiteList.TabIndex = 4;
            this.btn_IPWhiteList.UseVisualStyleBackColor = false;
            this.btn_IPWhiteList.Click += new System.EventHandler(this.btn_IPWhiteList_Click);
            // 
            // btn_About
            // 
            this.btn_About.BackColor = System.Drawing.Color.Transparent;
            this.btn_About.FlatAppearance.BorderSize = 0;
            this.btn_About.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0, 106, 215);
            this.btn_About.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Orange;
            this.btn_About.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_About.Image = global::RalveTra.Properties.Resources.icon_menu_About;
            this.btn_About.Location = new System.Drawing.Point(0, 157);
            this.btn_About.Margin = new System.Windows.Forms.Padding(0);
            this.btn_About.Name = "btn_About";
            this.btn_About.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.btn_About.Size = new System.Drawing.Size(51, 51);
            this.btn_About.TabIndex = 3;
            this.btn_About.UseVisualStyleBackColor = false;
            this.btn_About.Click += new System.EventHandler(this.btn_About_Click);
            // 
            // btn_Settings
            // 
            this.btn_Settings.BackColor = System.Drawing.Color.Transparent;
            this.btn_Settings.FlatAppearance.BorderSize = 0;
            this.btn_Settings.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0, 106, 215);
            this.btn_Settings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Orange;
            this.btn_Settings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Settings.Image = global::RalveTra.Properties.Resources.icon_menu_Setting;
            this.btn_Settings.Location = new System.Drawing.Point(0, 106);
            this.btn_Settings.Margin = new System.Windows.Forms.Padding(0);
            this.btn_Settings.Name = "btn_Settings";
            this.btn_Settings.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.btn_Settings.Size = new System.Drawing.Size(51, 51);
            this.btn_Settings.TabIndex = 2;
            this.btn_Settings.UseVisualStyleBackColor = false;
            this.btn_Settings.Click += new System.EventHandler(this.btn_Settings_Click);
            // 
            // btn_CardReader
            // 
            this.btn_CardReader.BackColor = System.Drawing.Color.Transparent;
            this.btn_CardReader.FlatAppearance.BorderSize = 0;
            this.btn_CardReader.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(0, 106, 215);
            this.btn_CardReader.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Orange;
            this.btn_CardReader.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_CardReader.Image = global::RalveTra.Properties.Resources.icon_menu_CardReader;
            this.btn_CardReader.Location = new System.Drawing.Point(0, 55);
            this.btn_CardReader.Margin = new System.Windows.Forms.Padding(0);
            this.btn_CardReader.Name = "btn_CardReader";
            this.btn_CardReader.Size = new System.Drawing.Size(51, 51);
            this.btn_CardReader.TabIndex = 1;
            this.btn_CardReader.UseVisualStyleBackColor = false;
            this.btn_CardReader.Click += new System.EventHandler(this.btn_CardReader_Click);
            // 
            // btn_GoBack
            // 
            this.btn_GoBack.BackColor = System.Drawing.Color.OliveDrab;
            this.btn_GoBack.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_GoBack.FlatAppearance.BorderSize = 0;
            this.btn_GoBack.FlatAppearance.MouseOverBackColor = System.Drawing.Color.YellowGreen;
            this.btn_GoBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_GoBack.Image = global::RalveTra.Properties.Resources.icon_Index;
            this.btn_GoBack.Location = new System.Drawing.Point(0, 0);
            this.btn_GoBack.Margin = new System.Windows.Forms.Padding(0);
            this.btn_GoBack.Name = "btn_GoBack";
            this.btn_GoBack.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.btn_GoBack.Size = new System.Drawing.Size(51, 55);
            this.btn_GoBack.TabIndex = 0;
            this.btn_GoBack.UseVisualStyleBackColor = false;
            this.btn_GoBack.Click += new System.EventHandler(this.btn_GoBack_Click);
            // 
            // flpanel_Menu
            // 
            this.flpanel_Menu.BackColor = System.Drawing.Color.FromArgb(0, 70, 143);
            this.flpanel_Menu.Controls.Add(this.btn_GoBack);
            this.flpanel_Menu.Controls.Add(this.btn_CardReader);
            this.flpanel_Menu.Controls.Add(this.btn_Settings);
            this.flpanel_Menu.Controls.Add(this.btn_About);
            this.flpanel_Menu.Controls.Add(this.btn_IPWhiteList);
            this.flpanel_Menu.Controls.Add(this.btn_SysLog);
            this.flpanel_Menu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpanel_Menu.Location = new System.Drawing.Point(0, 0);
            this.flpanel_Menu.Name = "flpanel_Menu";
            this.flpanel_Menu.Size = new System.Drawing.Size(51, 485);
            this.flpanel_Menu.TabIndex = 1;
            // 
            // UcMenu
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.flpanel_Menu);
            this.DoubleBuffered = true;
            this.Name = "UcMenu";
            this.Size = new System.Drawing.Size(51, 485);
            this.Load += new System.EventHandler(this.UcMenu_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.UcMenu_MouseDown);
            this.flpanel_Menu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btn_GoBack;
        internal System.Windows.Forms.Button btn_CardReader;
        internal System.Windows.Forms.Button btn_SysLog;
        internal System.Windows.Forms.Button btn_IPWhiteList;
        internal System.Windows.Forms.Button btn_About;
        internal System.Windows.Forms.Button btn_Settings;
        private System.Windows.Forms.FlowLayoutPanel flpanel_Menu;
    }
}
