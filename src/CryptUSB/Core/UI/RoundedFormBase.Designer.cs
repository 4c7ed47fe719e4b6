namespace CryptUSB.Core.UI
{
    partial class RoundedFormBase
    {
        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RoundedFormBase
            // 
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Name = "RoundedFormBase";
            this.Text = "EncryptUSB";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
