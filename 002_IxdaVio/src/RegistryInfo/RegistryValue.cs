using System;
using Microsoft.Win32;

namespace RegistryInfo
{
    /// <summary>
    /// Reads the stored settings of HKEY_LOCAL_MACHINE\SOFTWARE\MIBEBEX-GMBH\IxmeNia32.
    /// </summary>
    public class RegistryValue
    {
        #region Methoden
        /// <summary>
        /// Signal at the end of a conversion: 2 beeps, 3 speaks a message, any other value is silent.
        /// </summary>
        public int ReadEndMessage()
        {
            RegistryKey rk = Registry.LocalMachine;
            rk = rk.OpenSubKey(@"SOFTWARE\MIBEBEX-GMBH\IxmeNia32");
            return (int)rk.GetValue("EndMessage");
        }
        #endregion
    }
}
