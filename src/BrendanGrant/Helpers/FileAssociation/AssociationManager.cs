using Microsoft.Win32;

namespace BrendanGrant.Helpers.FileAssociation
{
    /// <summary>
    /// Links file extensions to a program id whose open command runs the program, under
    /// HKEY_CLASSES_ROOT.
    /// </summary>
    public class AssociationManager
    {
        private const string OpenCommandPath = @"\shell\open\command";
        private readonly RegistryWrapper _registry = new RegistryWrapper();

        public void Associate(string progId, string openCommand, params string[] extensions)
        {
            _registry.Write(progId + OpenCommandPath, "", openCommand);
            foreach (var extension in extensions)
            {
                _registry.Write(extension, "", progId);
            }
        }

        /// <summary>
        /// Removes what Associate wrote: the program id's key, and each extension's link to it.
        /// </summary>
        public void Deassociate(string progId, params string[] extensions)
        {
            foreach (var extension in extensions)
            {
                if (progId.Equals(_registry.Read(extension, "")))
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
                }
            }
            Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
        }
    }
}
