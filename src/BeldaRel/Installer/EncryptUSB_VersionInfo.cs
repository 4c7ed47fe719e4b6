using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace BeldaRel.Installer
{
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class EncryptUSB_VersionInfo
    {
        private string currentVersionField;

        private string installationFileNameField;

        private string installationDotNetInstallExcludedFileNameField;

        private string fullInstallationFileNameField;

        public string CurrentVersion
        {
            get
            {
                return this.currentVersionField;
            }
            set
            {
                this.currentVersionField = value;
            }
        }


        public string InstallationFileName
        {
            get
            {
                return this.installationFileNameField;
            }
            set
            {
                this.installationFileNameField = value;
            }
        }


        public string InstallationDotNetInstallExcludedFileName
        {
            get
            {
                return this.installationDotNetInstallExcludedFileNameField;
            }
            set
            {
                this.installationDotNetInstallExcludedFileNameField = value;
            }
        }


        public string FullInstallationFileName
        {
            get
            {
                return this.fullInstallationFileNameField;
            }
            set
            {
                this.fullInstallationFileNameField = value;
            }
        }
    }
}
