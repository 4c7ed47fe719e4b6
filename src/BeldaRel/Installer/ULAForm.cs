using System;
using System.Windows.Forms;

using BeldaRel.Core.UI;
using CryptUSB.Core.UI;
using CryptUSB.Distribution.Properties;

namespace BeldaRel.Installer
{
    /// <summary>
    /// Shows the licence. Accept ends the dialog with OK; Decline asks for confirmation and, once
    /// confirmed, ends it with No.
    /// </summary>
    public partial class ULAForm : RoundedFormBase
    {
        public ULAForm()
        {
            InitializeComponent();

            Branding.SetUpForm(this);
            tbLicence.Text = Resource.USB_to_Cloud_EULA;
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnDecline_Click(object sender, EventArgs e)
        {
            using (var confirmation = new DeclineConfirmationForm())
            {
                confirmation.SetInput(new FormPosition(this.Location, this.Size));
                // No on the confirmation returns to the licence.
                if (confirmation.ShowDialog(this) == DialogResult.Yes)
                {
                    this.DialogResult = DialogResult.No;
                }
            }
        }
    }
}
