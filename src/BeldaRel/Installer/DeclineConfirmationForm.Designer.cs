namespace BeldaRel.Installer
{
    partial class DeclineConfirmationForm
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            RenleNo.Utils.UI.SingleAssemblyComponentResourceManager resources = new RenleNo.Utils.UI.SingleAssemblyComponentResourceManager(typeof(DeclineConfirmationForm));
            this.lbMessage2 = new System.Windows.Forms.Label();
            this.lbMessage1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbMessage2
            // 
            this.lbMessage2.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lbMessage2, "lbMessage2");
            this.lbMessage2.ForeColor = System.Drawing.Color.FromArgb(64, 71, 79);
            this.lbMessage2.Name = "lbMessage2";
            // 
            // lbMessage1
            // 
            resources.ApplyResources(this.lbMessage1, "lbMessage1");
            this.lbMessage1.BackColor = System.Drawing.Color.Transparent;
            this.lbMessage1.ForeColor = System.Drawing.Color.FromArgb(64, 71, 79);
            this.lbMessage1.Name = "lbMessage1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // btnYes
            // 
            resources.ApplyResources(this.btnYes, "btnYes");
            this.btnYes.Name = "btnYes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // DeclineConfirmationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = CryptUSB.Distribution.Properties.Resource.background_small;
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lbMessage2);
            this.Controls.Add(this.lbMessage1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeclineConfirmationForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.Load += new System.EventHandler(this.FormatConfirmationForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lbMessage1;
        private System.Windows.Forms.Label lbMessage2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnYes;
    }
}
