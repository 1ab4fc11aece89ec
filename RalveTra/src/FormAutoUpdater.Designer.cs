using System.Drawing;

namespace RalveTra
{
    partial class FormAutoUpdater
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAutoUpdater));
            this.metroProgressBar = new MetroFramework.Controls.MetroProgressBar();
            this.label_desc = new MetroFramework.Controls.MetroLabel();
            this.mlabel_url = new MetroFramework.Controls.MetroLabel();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // metroProgressBar
            // 
            resources.ApplyResources(this.metroProgressBar, "metroProgressBar");
            this.metroProgressBar.Name = "metroProgressBar";
            // 
            // label_desc
            // 
            resources.ApplyResources(this.label_desc, "label_desc");
            this.label_desc.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.label_desc.Name = "label_desc";
            // 
            // mlabel_url
            // 
            resources.ApplyResources(this.mlabel_url, "mlabel_url");
            this.mlabel_url.Name = "mlabel_url";
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(119)))), ((int)(((byte)(53)))));
            this.btn_Cancel.FlatAppearance.BorderSize = 0;
            this.btn_Cancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(243)))), ((int)(((byte)(119)))), ((int)(((byte)(53)))));
            this.btn_Cancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Tomato;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.ForeColor = System.Drawing.Color.White;
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = false;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // FormAutoUpdater
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.mlabel_url);
            this.Controls.Add(this.label_desc);
            this.Controls.Add(this.metroProgressBar);
            this.MaximizeBox = false;
            this.Name = "FormAutoUpdater";
            this.Resizable = false;
            this.ShadowType = MetroFramework.Forms.MetroFormShadowType.SystemShadow;
            this.Style = MetroFramework.MetroColorStyle.Orange;
            this.Load += new System.EventHandler(this.FormAutoUpdater_Load);
            this.Shown += new System.EventHandler(this.FormAutoUpdater_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private MetroFramework.Controls.MetroProgressBar metroProgressBar;
        private MetroFramework.Controls.MetroLabel label_desc;
        private MetroFramework.Controls.MetroLabel mlabel_url;
        private System.Windows.Forms.Button btn_Cancel;
    }
}
