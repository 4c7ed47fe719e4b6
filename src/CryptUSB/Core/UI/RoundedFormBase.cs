using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CryptUSB.Core.UI
{
    public partial class RoundedFormBase : Form
    {
        // Win32-API-Methoden
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
             (
                 int nLeftRect,     // x-coordinate of upper-left corner
                 int nTopRect,      // y-coordinate of upper-left corner
                 int nRightRect,    // x-coordinate of lower-right corner
                 int nBottomRect,   // y-coordinate of lower-right corner
                 int nWidthEllipse, // width of ellipse
                 int nHeightEllipse // height of ellipse
             );

        [DllImport("Gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool DeleteObject(IntPtr hObject);   //Resourcen-Release!

        public RoundedFormBase()
        {
            KeyPreview = true; //Form erhält Tastatur-Events vor den Child-Controls. (für ESC-Handling in RoundedFormBase_KeyUp relevant)
            this.Load += RoundedFormBase_Load;
            this.KeyUp += RoundedFormBase_KeyUp;    // ESC-Handling
        }

        /// <summary>
        /// The region uses the current Width and Height with 16 by 16 rounded corners. It does not
        /// follow later resizing, so call this again after a size change.
        /// </summary>
        protected void MakeRoundedForm()
        {
            // CreateRoundRectRgn leaves out the right and bottom edges, so one pixel is added to
            // keep the last column and row.
            int controlWidth = this.Width + 1;
            int controlHeight = this.Height + 1;

            // Für den Designer ein kleiner Fix, damit die Formen noch richtig erkannt werde
            if (this.DesignMode)
            {
                controlHeight += 300;
            }

            //Gerundete Formen erstellen
            IntPtr ptrRound = CreateRoundRectRgn(0, 0, controlWidth, controlHeight, 16, 16);   

            // Form kann jetzt gemacht werden
            this.Region = Region.FromHrgn(ptrRound);
            // Releases the handle once Region has been built from it; without this each call leaks
            // one GDI object.
            DeleteObject(ptrRound); // Release Memory.
        }


        private void RoundedFormBase_Load(object sender, EventArgs e)
        {
            #region Runde Ecken

            // Runde Ecken erstellen
            MakeRoundedForm();

            // Dialog fokussieren (damit ESC-Taste abgefangen werden kann)
            this.Activate();

            #endregion
        }

        // Erlaubt das Schließen eines Dialongs mit der ESC-Taste
        private void RoundedFormBase_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // This closes the form only when it was opened with ShowDialog.
                DialogResult = DialogResult.Cancel;
                e.SuppressKeyPress = true;
            }
        }

    }
}
