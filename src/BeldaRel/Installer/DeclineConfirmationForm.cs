/*
 * A borderless, topmost dialog that asks the user to confirm declining. Yes closes it with
 * DialogResult.Yes, while Cancel or a close request from the tray icon closes it with
 * DialogResult.No. SetInput fills both message labels and stores the caller's position. The Load
 * handler reads that position to center the dialog over the calling form, falling back to
 * FormPosition.ComputeFormLocation when none was given, so SetInput has to run before the form is
 * shown.
 */
using System;
using System.Windows.Forms;

using RenleNo;
using RenleNo.Utils.UI;
using BeldaRel.Core.UI;
using CryptUSB.Core.UI;

namespace BeldaRel.Installer
{
    public partial class DeclineConfirmationForm : RoundedFormBase, RenleNo.IAppTrayControlledForm
    {
        private FormPosition _callerPosition;

        public bool OkToCloseFromTrayIcon
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A close driven from the tray counts as Cancel: the result is No, and the method always
        /// reports success.
        /// </summary>
        public bool CloseFromTray()
        {
            FormCloseAction();
            return true;
        }

        private void FormCloseAction()
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        /// <summary>
        /// Sets the input of the DeclineConfirmationForm
        /// </summary>
        /// <param name="callerPosition">The position of the form which called this one</param>
        public void SetInput(FormPosition callerPosition = null)
        {
            _callerPosition = callerPosition;

            this.lbMessage1.Text = CryptUSB.Distribution.Properties.Resource.AreYouSure;
            this.lbMessage2.Text = CryptUSB.Distribution.Properties.Resource.YouDecline;
        }

        public DeclineConfirmationForm()
        {
            InitializeComponent();

            Branding.SetUpForm(this);
        }

        private void FormatConfirmationForm_Load(object sender, EventArgs e)
        {
            // A null position, as with SetInput's default, places the form without reference to
            // any caller.
            this.Location = _callerPosition != null ?
                FormPosition.ComputeFormLocationAsCenterOfUnderlyingForm(this.Width, this.Height, _callerPosition) :
                FormPosition.ComputeFormLocation(this.Width, this.Height);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            FormCloseAction();
        }

    }

}
