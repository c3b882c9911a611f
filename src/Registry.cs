/*
 * Stores and reads settings in one per-user registry branch, Software\GPLWorkshop\ followed by the
 * product name. Each method opens that branch afresh from registryKey and subKey, so changing
 * either public field redirects later calls. Value names are upper-cased on read, write and delete
 * so they match. Most failures return false, 0 or null rather than throwing.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace GplWorkshop
{
    public class Registry
    {
        public string subKey = "Software\\GPLWorkshop\\" + Application.ProductName;

        public RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser;

        public Registry() {}

        public bool DeleteKey(string KeyName)
        {
            try
            {
                // CreateSubKey makes the branch if absent, so deleting from a missing branch still
                // returns true. The name is upper-cased, as Read and Write store it.
                using (RegistryKey rk = registryKey.CreateSubKey(subKey))
                    if (rk != null)
                        rk.DeleteValue(KeyName.ToUpper());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteSubKeyTree()
        {
            try
            {
                // Opening first checks that the branch exists; DeleteSubKeyTree throws on a
                // missing branch, and this check makes that case return true.
                using (RegistryKey rk = registryKey.OpenSubKey(subKey))
                    if (rk != null)
                        registryKey.DeleteSubKeyTree(subKey);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Read(string KeyName)
        {
            // This read-only open sits outside the try, so an exception here is not caught; the
            // finally block closes the key once it is open.
            RegistryKey rk = registryKey.OpenSubKey(subKey);
            if (rk == null) return null;
            try
            {
                // A missing value casts to null; a non-string value, such as an int passed to
                // Write, throws InvalidCastException and returns null.
                return (string)rk.GetValue(KeyName.ToUpper());
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                rk.Close();
            }
        }

        public int SubKeyCount()
        {
            try
            {
                // The count covers only the branch's direct subkeys, not deeper levels.
                using (RegistryKey rk = registryKey.OpenSubKey(subKey))
                    if (rk != null) return rk.SubKeyCount;
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int ValueCount()
        {
            try
            {
                using (RegistryKey rk = registryKey.OpenSubKey(subKey))
                    if (rk != null) return rk.ValueCount;
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public bool Write(string KeyName, object Value)
        {
            try
            {
                // If CreateSubKey returns null, SetValue throws and the catch returns false.
                using (RegistryKey rk = registryKey.CreateSubKey(subKey))
                    rk.SetValue(KeyName.ToUpper(), Value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
