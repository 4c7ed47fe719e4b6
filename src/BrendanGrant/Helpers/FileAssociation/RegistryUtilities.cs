/*
 * Moves a registry subkey to a new name. RenameSubKey opens the old key and creates the new one,
 * and CopyKey fills the new key recursively. Only after both keys are closed is the old tree
 * deleted.
 */
using Microsoft.Win32;

namespace BrendanGrant.Helpers.FileAssociation
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// Copies the subkey with its values and subkeys under the new name, then deletes the old
        /// one.
        /// </summary>
        public static void RenameSubKey(RegistryKey parentKey, string oldName, string newName)
        {
            using (var source = parentKey.OpenSubKey(oldName))
            using (var destination = parentKey.CreateSubKey(newName))
            {
                CopyKey(source, destination);
            }
            // This runs after the using block, so both keys are closed first. The old tree is
            // deleted only if the whole copy finished without throwing.
            parentKey.DeleteSubKeyTree(oldName);
        }

        private static void CopyKey(RegistryKey source, RegistryKey destination)
        {
            foreach (var valueName in source.GetValueNames())
            {
                // Reading with DoNotExpandEnvironmentNames and writing with the source's value
                // kind keeps expandable strings such as %TEMP% unexpanded. Every value keeps its
                // original registry type.
                destination.SetValue(valueName, source.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(valueName));
            }
            foreach (var subKeyName in source.GetSubKeyNames())
            {
                using (var sourceSubKey = source.OpenSubKey(subKeyName))
                using (var destinationSubKey = destination.CreateSubKey(subKeyName))
                {
                    // The copy recurses depth-first, so each nested subkey is created under its
                    // already copied parent before its own values and children are filled in.
                    CopyKey(sourceSubKey, destinationSubKey);
                }
            }
        }
    }
}
