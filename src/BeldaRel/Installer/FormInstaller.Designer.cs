namespace BeldaRel.Installer
{
    partial class FormInstaller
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnClose = new RenleNo.FlatButton(this.components);
            this.btnHelp = new RenleNo.FlatButton(this.components);
            this.progressInstalling = new System.Windows.Forms.ProgressBar();
            this.lblInstallationComplete = new System.Windows.Forms.Label();
            this.lbLoading = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.cbDrives = new System.Windows.Forms.ComboBox();
            this.lbSelectDriveAndUpdateStatus = new System.Windows.Forms.Label();
            this.btnRefreshDrives = new RenleNo.FlatButton(this.components);
            this.bwGetSupportedDrives = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = CryptUSB.Distribution.Properties.Resource.close_btn_topright;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnClose.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(254, 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(16, 16);
            this.btnClose.TabIndex = 20;
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.btnClose.MouseEnter += new System.EventHandler(this.btnClose_MouseEnter);
            this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
            // 
            // btnHelp
            // 
            this.btnHelp.BackColor = System.Drawing.Color.Transparent;
            this.btnHelp.BackgroundImage = CryptUSB.Distribution.Properties.Resource.help_btn_topright;
            this.btnHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnHelp.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnHelp.Location = new System.Drawing.Point(235, 6);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(16, 16);
            this.btnHelp.TabIndex = 19;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            this.btnHelp.MouseEnter += new System.EventHandler(this.btnHelp_MouseEnter);
            this.btnHelp.MouseLeave += new System.EventHandler(this.btnHelp_MouseLeave);
            // 
            // progressInstalling
            // 
            this.progressInstalling.Location = new System.Drawing.Point(12, 97);
            this.progressInstalling.Name = "progressInstalling";
            this.progressInstalling.Size = new System.Drawing.Size(254, 23);
            this.progressInstalling.Step = 1;
            this.progressInstalling.TabIndex = 27;
            this.progressInstalling.Visible = false;
            // 
            // lblInstallationComplete
            // 
            this.lblInstallationComplete.BackColor = System.Drawing.Color.Transparent;
            this.lblInstallationComplete.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Bold);
            this.lblInstallationComplete.ForeColor = System.Drawing.Color.FromArgb(63, 162, 36);
            this.lblInstallationComplete.Location = new System.Drawing.Point(12, 123);
            this.lblInstallationComplete.Margin = new System.Windows.Forms.Padding(0);
            this.lblInstallationComplete.Name = "lblInstallationComplete";
            this.lblInstallationComplete.Size = new System.Drawing.Size(135, 40);
            this.lblInstallationComplete.TabIndex = 28;
            this.lblInstallationComplete.Text = "Install complete";
            this.lblInstallationComplete.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblInstallationComplete.Visible = false;
            // 
            // lbLoading
            // 
            this.lbLoading.BackColor = System.Drawing.Color.Transparent;
            this.lbLoading.Image = CryptUSB.Distribution.Properties.Resource.loading;
            this.lbLoading.Location = new System.Drawing.Point(131, 106);
            this.lbLoading.Name = "lbLoading";
            this.lbLoading.Size = new System.Drawing.Size(16, 14);
            this.lbLoading.TabIndex = 29;
            this.lbLoading.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.BackColor = System.Drawing.Color.Transparent;
            this.btnOk.BackgroundImage = CryptUSB.Distribution.Properties.Resource.button_restore_hover;
            this.btnOk.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOk.Enabled = false;
            this.btnOk.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Bold);
            this.btnOk.ForeColor = System.Drawing.Color.FromArgb(70, 70, 70);
            this.btnOk.Location = new System.Drawing.Point(144, 130);
            this.btnOk.Name = "btnOk";
            this.btnOk.Padding = new System.Windows.Forms.Padding(23, 0, 0, 0);
            this.btnOk.Size = new System.Drawing.Size(122, 30);
            this.btnOk.TabIndex = 30;
            this.btnOk.Text = "Install";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // cbDrives
            // 
            this.cbDrives.DisplayMember = "Value";
            this.cbDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDrives.Enabled = false;
            this.cbDrives.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.cbDrives.FormattingEnabled = true;
            this.cbDrives.Location = new System.Drawing.Point(37, 97);
            this.cbDrives.Name = "cbDrives";
            this.cbDrives.Size = new System.Drawing.Size(228, 23);
            this.cbDrives.TabIndex = 31;
            this.cbDrives.ValueMember = "Key";
            this.cbDrives.SelectedIndexChanged += new System.EventHandler(this.cbDrives_SelectedIndexChanged);
            // 
            // lbSelectDriveAndUpdateStatus
            // 
            this.lbSelectDriveAndUpdateStatus.BackColor = System.Drawing.Color.Transparent;
            this.lbSelectDriveAndUpdateStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.lbSelectDriveAndUpdateStatus.ForeColor = System.Drawing.Color.White;
            this.lbSelectDriveAndUpdateStatus.Location = new System.Drawing.Point(9, 77);
            this.lbSelectDriveAndUpdateStatus.Name = "lbSelectDriveAndUpdateStatus";
            this.lbSelectDriveAndUpdateStatus.Size = new System.Drawing.Size(257, 50);
            this.lbSelectDriveAndUpdateStatus.TabIndex = 32;
            this.lbSelectDriveAndUpdateStatus.Text = "Pick Your Drive for Installation";
            // 
            // btnRefreshDrives
            // 
            this.btnRefreshDrives.BackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.BackgroundImage = CryptUSB.Distribution.Properties.Resource.restore;
            this.btnRefreshDrives.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefreshDrives.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnRefreshDrives.FlatAppearance.BorderSize = 0;
            this.btnRefreshDrives.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnRefreshDrives.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRefreshDrives.Location = new System.Drawing.Point(12, 99);
            this.btnRefreshDrives.Name = "btnRefreshDrives";
            this.btnRefreshDrives.Size = new System.Drawing.Size(16, 16);
            this.btnRefreshDrives.TabIndex = 33;
            this.btnRefreshDrives.UseVisualStyleBackColor = true;
            this.btnRefreshDrives.Visible = false;
            this.btnRefreshDrives.Click += new System.EventHandler(this.btnRefreshDrives_Click);
            // 
            // bwGetSupportedDrives
            // 
            this.bwGetSupportedDrives.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwGetSupportedDrives_DoWork);
            this.bwGetSupportedDrives.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwGetSupportedDrives_RunWorkerCompleted);
            // 
            // FormInstaller
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = CryptUSB.Distribution.Properties.Resource.background_small;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(278, 172);
            this.Controls.Add(this.btnRefreshDrives);
            this.Controls.Add(this.cbDrives);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lbLoading);
            this.Controls.Add(this.lblInstallationComplete);
            this.Controls.Add(this.progressInstalling);
            this.Controls.Add(this.lbSelectDriveAndUpdateStatus);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnHelp);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormInstaller";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EncryptUSB";
            this.Load += new System.EventHandler(this.FormInstaller_Load);
            this.Shown += new System.EventHandler(this.FormInstaller_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormInstaller_MouseDown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormInstaller_FormClosing);
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.FormInstaller_HelpButtonClicked);
            this.ResumeLayout(false);

        }

        #endregion

        private RenleNo.FlatButton btnRefreshDrives;
        private System.Windows.Forms.Label lbSelectDriveAndUpdateStatus;
        private System.Windows.Forms.ComboBox cbDrives;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lbLoading;
        private System.Windows.Forms.Label lblInstallationComplete;
        private System.Windows.Forms.ProgressBar progressInstalling;
        private RenleNo.FlatButton btnClose;
        private RenleNo.FlatButton btnHelp;
        private System.ComponentModel.BackgroundWorker bwGetSupportedDrives;
    }
}
