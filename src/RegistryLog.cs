/*
 * Keeps run status as string values under one fixed key in HKEY_CURRENT_USER: start and end
 * timestamps, the last frozen signal, named signals and a Read flag. Each accessor opens the key
 * writable and creates it when missing, returning quietly or with its default if creation yields
 * null. StartOPC blanks all existing values before writing the new start time, so the previous
 * run's values do not carry over.
 */
using System;
using Microsoft.Win32;

namespace IPSOPC
{
    class RegistryLog
    {
        private const string REG_KEY = "Software\\ABB Industrial IT\\Robotics IT\\IPS OPC Server";
        private const string REG_OPC_START = "OPC_Start";
        private const string REG_OPC_END = "OPC_End";
        private const string REG_OPC_LAST_FREEZE = "LastFreezedSignal";
        private const string REG_OPC_COMM = "Read";

        /// <summary>
        /// Overwrites every existing value with a single space rather than deleting it, so the
        /// value names stay but their contents are lost. Any registry error is swallowed.
        /// </summary>
        public static void ResetReg()
        {
            try
            {
                // The key is opened read-only just to list value names. The writable handle comes
                // from CreateSubKey, which opens the existing key.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY);
                if (rk != null)
                {
                    foreach (string rKey in rk.GetValueNames())
                    {
                        RegistryKey sKey = Registry.CurrentUser.CreateSubKey(REG_KEY);
                        if (sKey != null)
                        {
                            sKey.SetValue(rKey, " ");
                        }
                    }
                }
            }
            catch (Exception)
            { 
            }
        }

        public static void StartOPC(string value)
        {
            // Blanking comes first so the start time written below is not erased. Unlike ResetReg,
            // errors from here on are not caught.
            ResetReg();
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return;
            }
            rk.SetValue(REG_OPC_START, value);
        }

        public static string GetOPCStart()
        {
            string rString = "";
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return rString;
            }
            // Returns the empty-string default when the value is missing, and a single space if
            // ResetReg blanked it.
            rString = rk.GetValue(REG_OPC_START, rString).ToString();
            return rString;
        }

        public static void EndOPC(string value)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return;
            }
            rk.SetValue(REG_OPC_END, value);
        }

        public static string GetOPCEnd()
        {
            string rString = "";
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return rString;
            }
            rString = rk.GetValue(REG_OPC_END, rString).ToString();
            return rString;
        }

        public static void SetLastFreezedSignal(string value)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return;
            }
            rk.SetValue(REG_OPC_LAST_FREEZE, value);
        }

        /// <summary>
        /// Writes whatever value name the caller passes. It sits alongside the fixed names and is
        /// blanked by the next ResetReg.
        /// </summary>
        public static void SetRegSignal(string regKey, string value)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return;
            }
            rk.SetValue(regKey, value);
        }

        public static string GetLastFreezedSignal()
        {
            string rString = "";
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
            if (rk == null)
            {
                rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                if (rk == null)
                    return rString;
            }
            rString = rk.GetValue(REG_OPC_LAST_FREEZE, rString).ToString();
            return rString;
        }

        public static void SetRegRead()
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                    if (rk == null)
                        return;
                }
                // Sets the Read flag to "0", which GetRegRead then reports back.
                rk.SetValue(REG_OPC_COMM, "0");
            }
            catch (Exception)
            {
                
            }
        }

        public static string GetRegRead()
        {
            try
            {
                // "0" is returned only when the key cannot be created.
                string rString = "0";
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(REG_KEY);
                    if (rk == null)
                        return rString;
                }
                // GetValue has no default here, so a missing value gives null and ToString throws.
                // The catch then returns "1", as it does for any other registry error. After
                // ResetReg the value reads as a single space.
                rString = rk.GetValue(REG_OPC_COMM).ToString();
                return rString;
            }
            catch (Exception)
            {
                return "1";
            }
        }
    }
}
