/*
 * Reads, writes and deletes named values under HKEY_CLASSES_ROOT, with the key given as a
 * backslash-separated path relative to that root. Each method walks the path one segment at a
 * time, opening each key as a child of the one before. Read and Delete give up quietly at the
 * first missing key. Write creates missing keys as it goes and picks the stored kind from the
 * value's type and, for numbers, from the kind already stored.
 */
namespace BrendanGrant.Helpers.FileAssociation
{
    using Microsoft.Win32;
    using System;

    internal class RegistryWrapper
    {
        /// <summary>
        /// Returns the stored value at the end of path, or null when any key on the path or the
        /// value is missing. For example, "txtfile\shell\open\command" opens four keys in turn
        /// before reading.
        /// </summary>
        public object Read(string path, string valueName)
        {
            RegistryKey registryKey = Registry.ClassesRoot;
            string[] strArray = path.Split('\\');
            if ((strArray != null) && (strArray.Length != 0))
            {
                for (int i = 0; i < strArray.Length; i++)
                {
                    // Each key is closed once its child is open; the root stays open.
                    RegistryKey parentKey = registryKey;
                    registryKey = registryKey.OpenSubKey(strArray[i]);
                    if (i > 0)
                    {
                        parentKey.Close();
                    }
                    if (registryKey == null)
                    {
                        return null;
                    }
                    if (i == (strArray.Length - 1))
                    {
                        // Expandable strings come back as stored, with their %VAR% references not
                        // expanded.
                        using (registryKey)
                        {
                            return registryKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        }
                    }
                }
                return null;
            }
            return null;
        }
        public void Write(string path, string valueName, object value)
        {
            RegistryKey registryKey = Registry.ClassesRoot;
            // parentKey tracks the previous segment's key, because a missing segment must be
            // created under it rather than under the null that OpenSubKey returned.
            RegistryKey parentKey = registryKey;
            string[] strArray = path.Split('\\');
            if ((strArray != null) && (strArray.Length != 0))
            {
                for (int i = 0; i < strArray.Length; i++)
                {
                    registryKey = registryKey.OpenSubKey(strArray[i], true);
                    if (registryKey == null)
                    {
                        registryKey = parentKey.CreateSubKey(strArray[i]);
                    }
                    if (i == (strArray.Length - 1))
                    {
                        // A value of any type other than string, uint, enum or Guid still creates
                        // the keys but writes nothing.
                        if (value is string)
                        {
                            registryKey.SetValue(valueName, value.ToString());
                        }
                        else if ((value is uint) || value.GetType().IsEnum)
                        {
                            // A new value is always written as a DWORD. An existing value keeps
                            // its stored kind: DWORD, four binary bytes or text. Any other
                            // existing kind is left unchanged.
                            // A uint is stored by its bits, since a DWORD takes a signed int.
                            object dword = (value is uint) ? unchecked((int)(uint)value) : value;
                            if (registryKey.GetValue(valueName, null) == null)
                            {
                                registryKey.SetValue(valueName, dword, RegistryValueKind.DWord);
                            }
                            else
                            {
                                RegistryValueKind valueKind = registryKey.GetValueKind(valueName);
                                if (valueKind == RegistryValueKind.DWord)
                                {
                                    registryKey.SetValue(valueName, dword, RegistryValueKind.DWord);
                                }
                                else if (valueKind == RegistryValueKind.Binary)
                                {
                                    // The bytes are laid out low byte first, so 0x00001A2B becomes
                                    // 2B 1A 00 00.
                                    uint bits = (uint)value;
                                    byte[] buffer = new byte[4];
                                    buffer[0] = (byte)(bits & 0xff);
                                    buffer[1] = (byte)((bits & 0xff00) >> 8);
                                    buffer[2] = (byte)((bits & 0xff0000) >> 0x10);
                                    buffer[3] = (byte)((bits & 0xff000000L) >> 0x18);
                                    registryKey.SetValue(valueName, buffer, RegistryValueKind.Binary);
                                }
                                else if (valueKind == RegistryValueKind.String)
                                {
                                    // The text form is x plus eight uppercase hex digits, so
                                    // 0x1A2B becomes x00001A2B.
                                    registryKey.SetValue(valueName, "x" + ((uint)value).ToString("X8"));
                                }
                            }
                        }
                        else if (value is Guid)
                        {
                            registryKey.SetValue(valueName, ((Guid)value).ToString("B"));
                        }
                    }
                    if (i > 0)
                    {
                        parentKey.Close();
                    }
                    parentKey = registryKey;
                }
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }
        /// <summary>
        /// Removes only the named value, never a key. A missing key ends the walk silently, and
        /// passing throwOnMissingValue as false makes a missing value a no-op too.
        /// </summary>
        public void Delete(string path, string valueName)
        {
            RegistryKey registryKey = Registry.ClassesRoot;
            string[] strArray = path.Split('\\');
            if ((strArray != null) && (strArray.Length != 0))
            {
                for (int i = 0; i < strArray.Length; i++)
                {
                    RegistryKey parentKey = registryKey;
                    registryKey = registryKey.OpenSubKey(strArray[i], true);
                    if (i > 0)
                    {
                        parentKey.Close();
                    }
                    if (registryKey == null)
                    {
                        return;
                    }
                    if (i == (strArray.Length - 1))
                    {
                        registryKey.DeleteValue(valueName, false);
                        registryKey.Close();
                    }
                }
            }
        }
    }
}
