/*
 * Reads and writes the FEATURE_BROWSER_EMULATION value for BriveVan.exe, which sets the IE
 * document mode used by the embedded browser. The current value is read from HKLM first, with HKCU
 * as the fallback. When it is below 9000, a new value chosen from the installed IE version is
 * written to HKCU only, together with a FEATURE_96DPI_PIXEL flag of 1. Registry write errors are
 * logged, not thrown.
 */
using Microsoft.Win32;
using brataza.Helper;
using System;

namespace brataza
{
    sealed class IEEmulatorUpdate
    {
        const string emulatorPath = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        const string dpiAwarePath = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL";
        /// <summary>
        /// Registry value name under both feature keys; it must equal the executable's file name
        /// for the setting to apply to this process.
        /// </summary>
        const string exeValueName = @"BriveVan.exe";

        public static bool IsIEEmulatorVerionSetted()
        {
            // 9000 is the IE9 emulation value; anything lower, including 0 when nothing is stored,
            // counts as not set.
            return GetIEEmulatorVersion() >= 9000;
        }

        public static void UpdateIEEmulatorVersion()
        {
            // Writing is skipped when HKLM or HKCU already gives 9000 or more, so on this path a
            // higher existing setting is never lowered.
            if (GetIEEmulatorVersion() < 9000)
            {
                SetIEEmulatorVersion();
            }
        }

        /// <summary>
        /// 强制改变IE内嵌版本
        /// </summary>
        public static void SetIEEmulatorVersion()
        {
            int regVal = GenerateIEEmulatorVersion();

            try
            {
                // The key is opened writable under HKCU, which needs no machine-wide rights, and
                // is created when missing.
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(emulatorPath,true);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(emulatorPath);
                }

                if (regKey != null)
                {
                    var currentValue = regKey.GetValue(exeValueName);

                    // Any stored value is overwritten with a DWORD, which is the kind
                    // DoGetIEEmulatorVersion can unbox to int.
                    regKey.SetValue(exeValueName, regVal, RegistryValueKind.DWord);
                    regKey.Close();
                }

                regKey = Registry.CurrentUser.OpenSubKey(dpiAwarePath, true);
                if (regKey == null)
                {
                    regKey = Registry.CurrentUser.CreateSubKey(dpiAwarePath);
                }

                if (regKey != null)
                {
                    var currentDpiAware = regKey.GetValue(exeValueName);

                    // A value of 1 turns FEATURE_96DPI_PIXEL on for this executable.
                    regKey.SetValue(exeValueName, 1, RegistryValueKind.DWord);
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Can not update IEEmulatorVersion in registry, error=" + ex.Message, "general");
            }
        }

        /// <summary>
        /// 获取IE进程使用的版本
        /// </summary>
        /// <returns></returns>
        private static int GetIEEmulatorVersion()
        {
            int regVal = 0;

            // HKCU is read only when HKLM has no usable value. As a result, an HKLM value below
            // 9000 makes every update call rewrite HKCU, and that rewrite never changes what this
            // method returns.
            if (!DoGetIEEmulatorVersion(Registry.LocalMachine, ref regVal))
            {
                DoGetIEEmulatorVersion(Registry.CurrentUser, ref regVal);
            }

            return regVal;
        }

        private static bool DoGetIEEmulatorVersion(RegistryKey registryKey, ref int version)
        {
            if (registryKey != null)
            {
                RegistryKey regKey = registryKey.OpenSubKey(emulatorPath);

                if (regKey != null)
                {
                    try
                    {
                        var val = regKey.GetValue(exeValueName);

                        if (val != null)
                        {
                            // A value that is not a DWORD throws InvalidCastException on the unbox
                            // and is treated as absent, so the lookup moves on to the next hive.
                            version = (int)val;
                            return true;
                        }
                    }
                    catch (InvalidCastException)
                    { }
                    finally
                    {
                        regKey.Close();
                    }
                }
            }

            return false;
        }

        private static bool GetIsDpiAware()
        {
            // True if either hive stores exactly 1; HKLM is checked first and short-circuits the
            // HKCU read.
            return DoGetIsDpiAware(Registry.LocalMachine) || DoGetIsDpiAware(Registry.CurrentUser);
        }

        private static bool DoGetIsDpiAware(RegistryKey registryKey)
        {
            bool isDpiAware = false;
            RegistryKey regKey = registryKey.OpenSubKey(dpiAwarePath);

            if (regKey != null)
            {
                try
                {
                    var val = regKey.GetValue(exeValueName);

                    if (val != null)
                    {
                        isDpiAware = (int)val == 1;
                    }
                }
                catch (InvalidCastException)
                { }
            }

            return isDpiAware;
        }

        #region variable and method for auto update IE Emulator Version depending on actual IE version

        private static int GenerateIEEmulatorVersion()
        {
            var emulationVersion = 9000;
            // The installed IE Version string decides the emulation value: for example "9.11.x"
            // gives 11000 and "9.10.x" gives 10000. Any other version, or a missing key or value,
            // keeps 9000.
            RegistryKey regIEKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer");
            if (regIEKey == null)
            {
                return emulationVersion;
            }
            string regVersion = regIEKey.GetValue("Version") as string;
            if (regVersion != null)
            {
                if (regVersion.StartsWith(@"9.11"))
                {
                    emulationVersion = 11000;
                }
                else if (regVersion.StartsWith(@"9.10"))
                {
                    emulationVersion = 10000;
                }
            }
            return emulationVersion;
        }
        #endregion
    }
}
