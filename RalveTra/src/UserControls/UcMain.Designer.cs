namespace RalveTra.UserControls
{
    partial class UcMain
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UcMain));
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.lbl_ConnectionTime = new System.Windows.Forms.Label();
            this.btn_ServerSwitch = new System.Windows.Forms.Button();
            this.lbl_desc = new System.Windows.Forms.Label();
            this.lbl_Welcome = new System.Windows.Forms.Label();
            this.lbl_Expiration = new System.Windows.Forms.Label();
            this.mstb_ExpirationDate = new System.Windows.Forms.MaskedTextBox();
            this.timer_FlashIcon = new System.Windows.Forms.Timer(this.components);
            this.lbl_company = new System.Windows.Forms.Label();
            this.dbpanel_Base.SuspendLayout();
            this.SuspendLayout();
            // 
            // dbpanel_Base
            // 
            this.dbpanel_Base.Controls.Add(this.lbl_company);
            this.dbpanel_Base.Controls.Add(this.mstb_ExpirationDate);
            this.dbpanel_Base.Controls.Add(this.lbl_Expiration);
            this.dbpanel_Base.Controls.Add(this.lbl_Welcome);
            this.dbpanel_Base.Controls.Add(this.lbl_desc);
            this.dbpanel_Base.Controls.Add(this.btn_ServerSwitch);
            this.dbpanel_Base.Controls.Add(this.lbl_ConnectionTime);
            this.dbpanel_Base.Controls.SetChildIndex(this.lbl_ConnectionTime, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.btn_ServerSwitch, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.lbl_desc, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.lbl_Welcome, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.lbl_Expiration, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.mstb_ExpirationDate, 0);
            this.dbpanel_Base.Controls.SetChildIndex(this.lbl_company, 0);
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // lbl_ConnectionTime
            // 
            resources.ApplyResources(this.lbl_ConnectionTime, "lbl_ConnectionTime");
            this.lbl_ConnectionTime.BackColor = System.Drawing.Color.Transparent;
            this.lbl_ConnectionTime.ForeColor = System.Drawing.Color.Gold;
            this.lbl_ConnectionTime.Name = "lbl_ConnectionTime";
            // 
            // btn_ServerSwitch
            // 
            this.btn_ServerSwitch.BackColor = System.Drawing.Color.Transparent;
            this.btn_ServerSwitch.BackgroundImage = global::RalveTra.Properties.Resources.pic_serverSwitch;
            resources.ApplyResources(this.btn_ServerSwitch, "btn_ServerSwitch");
            this.btn_ServerSwitch.FlatAppearance.BorderSize = 0;
            this.btn_ServerSwitch.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btn_ServerSwitch.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btn_ServerSwitch.ForeColor = System.Drawing.Color.Transparent;
            this.btn_ServerSwitch.Name = "btn_ServerSwitch";
            this.btn_ServerSwitch.UseVisualStyleBackColor = false;
            this.btn_ServerSwitch.Click += new System.EventHandler(this.btn_ServerSwitch_Click);
            this.btn_ServerSwitch.MouseEnter += new System.EventHandler(this.btn_ServerSwitch_MouseEnter);
            this.btn_ServerSwitch.MouseLeave += new System.EventHandler(this.btn_ServerSwitch_MouseLeave);
            // 
            // lbl_desc
            // 
            resources.ApplyResources(this.lbl_desc, "lbl_desc");
            this.lbl_desc.BackColor = System.Drawing.Color.Transparent;
            this.lbl_desc.ForeColor = System.Drawing.Color.Gold;
            this.lbl_desc.Name = "lbl_desc";
            // 
            // lbl_Welcome
            // 
            resources.ApplyResources(this.lbl_Welcome, "lbl_Welcome");
            this.lbl_Welcome.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Welcome.ForeColor = System.Drawing.Color.Gold;
            this.lbl_Welcome.Name = "lbl_Welcome";
            // 
            // lbl_Expiration
            // 
            resources.ApplyResources(this.lbl_Expiration, "lbl_Expiration");
            this.lbl_Expiration.BackColor = System.Drawing.Color.Transparent;
            this.lbl_Expiration.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(140)))), ((int)(((byte)(219)))));
            this.lbl_Expiration.Name = "lbl_Expiration";
            // 
            // mstb_ExpirationDate
            // 
            this.mstb_ExpirationDate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(215)))));
            this.mstb_ExpirationDate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.mstb_ExpirationDate, "mstb_ExpirationDate");
            this.mstb_ExpirationDate.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(140)))), ((int)(((byte)(219)))));
            this.mstb_ExpirationDate.Name = "mstb_ExpirationDate";
            this.mstb_ExpirationDate.ReadOnly = true;
            // 
            // timer_FlashIcon
            // 
            this.timer_FlashIcon.Interval = 300;
            this.timer_FlashIcon.Tick += new System.EventHandler(this.timer_FlashIcon_Tick);
            // 
            // lbl_company
            // 
            resources.ApplyResources(this.lbl_company, "lbl_company");
            this.lbl_company.BackColor = System.Drawing.Color.Transparent;
            this.lbl_company.ForeColor = System.Drawing.Color.Gold;
            this.lbl_company.Name = "lbl_company";
            // 
            // UcMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "UcMain";
            this.Load += new System.EventHandler(this.UcMain_Load);
            this.dbpanel_Base.ResumeLayout(false);
            this.dbpanel_Base.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lbl_Welcome;
        private System.Windows.Forms.Label lbl_desc;
        private System.Windows.Forms.Button btn_ServerSwitch;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label lbl_ConnectionTime;
        private System.Windows.Forms.Label lbl_Expiration;
        private System.Windows.Forms.MaskedTextBox mstb_ExpirationDate;
        private System.Windows.Forms.Timer timer_FlashIcon;
        private System.Windows.Forms.Label lbl_company;
    }
}
