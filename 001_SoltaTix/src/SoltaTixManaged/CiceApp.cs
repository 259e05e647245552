/*
 * The installer's work on the machine: it launches each step's process (or the Windows Installer
 * run) and watches it from a worker task, checks the archive's Authenticode signature, reads the
 * MSI's properties, starts Tormera and writes the installer's settings to the registry. What the
 * machine lacks (wintrust.dll, msi.dll) fails the call, which the steps turn into their exit reason.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Microsoft.Win32;
using SoltaTix;

namespace SoltaTixManaged
{
    public class CiceApp
    {
        private static ILog logger = LogManager.GetLogger("SoltaTix");

        private const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        private class ProcessThreadStep
        {
            public Process Process;
            public Task<bool> Thread;
        }

        private readonly Dictionary<InstallStep, ProcessThreadStep> processThreadSteps = new Dictionary<InstallStep, ProcessThreadStep>();
        private Process tormeraProcess = null;

        // The generation is the first part of the product version, e.g. "2022" of "2022.1.0".
        public string getProductGeneration()
        {
            return ConfigFile.Instance.ProductVersion.Split('.')[0];
        }

        public string getInstallDir()
        {
            return ViewDependentData.Instance.DefaultInstallFolder;
        }

        public string getCurrentLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Starts the process for the step in progress; the step's thread ends successful when the
        /// process exits with 0 (or, with acceptRebootRequired, with a "reboot required" code).
        /// </summary>
        public bool launchProcess(string path, string arguments, bool acceptRebootRequired)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = path;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

                startProcessThreadStep(InstallerSteps.currentStep, process, () =>
                {
                    process.WaitForExit();
                    logger.InfoFormat("{0} exited with {1}", path, process.ExitCode);
                    return process.ExitCode == 0 || (acceptRebootRequired &&
                        (process.ExitCode == ERROR_SUCCESS_REBOOT_REQUIRED || process.ExitCode == ERROR_SUCCESS_REBOOT_INITIATED));
                });
                return true;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot launch {0} (ex={1})", path, ex.Message);
                return false;
            }
        }

        public bool step_LaunchPCInstallation(string msiPath)
        {
            string commandLine = string.Format("INSTALLDIR=\"{0}\" REBOOT=ReallySuppress", getInstallDir());
            startProcessThreadStep(InstallStep.MSIInProgress, null, () =>
            {
                MsiSetInternalUI(INSTALLUILEVEL_BASIC, IntPtr.Zero);
                uint result = MsiInstallProduct(msiPath, commandLine);
                logger.InfoFormat("Windows Installer ended {0} with {1}", msiPath, result);
                return result == 0 || result == ERROR_SUCCESS_REBOOT_REQUIRED || result == ERROR_SUCCESS_REBOOT_INITIATED;
            });
            return true;
        }

        private void startProcessThreadStep(InstallStep step, Process process, Func<bool> work)
        {
            ProcessThreadStep processThreadStep = new ProcessThreadStep { Process = process };
            processThreadStep.Thread = Task.Run(() =>
            {
                try
                {
                    return work();
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("STEP {0} failed (ex={1})", step, ex.Message);
                    return false;
                }
            });
            lock (processThreadSteps)
            {
                processThreadSteps[step] = processThreadStep;
            }
        }

        /// <summary>
        /// True once the step's thread has ended (or the step has none); succeeded tells how it ended.
        /// </summary>
        public bool isProcessThreadStepFinished(InstallStep step, ref bool succeeded)
        {
            ProcessThreadStep processThreadStep;
            lock (processThreadSteps)
            {
                processThreadSteps.TryGetValue(step, out processThreadStep);
            }
            if (processThreadStep != null && !processThreadStep.Thread.IsCompleted)
                return false;

            succeeded = processThreadStep != null && processThreadStep.Thread.Result;
            return true;
        }

        public void stopProcessThreadStep(InstallStep step)
        {
            ProcessThreadStep processThreadStep;
            lock (processThreadSteps)
            {
                processThreadSteps.TryGetValue(step, out processThreadStep);
            }
            try
            {
                if (processThreadStep?.Process != null && !processThreadStep.Process.HasExited)
                    processThreadStep.Process.Kill();
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot stop the process of STEP {0} (ex={1})", step, ex.Message);
            }
        }

        /// <summary>
        /// Trusted by Windows (WinVerifyTrust) and signed by the signer whose subject is given
        /// (RDN order as written, e.g. "C=DE, ..., CN=...").
        /// </summary>
        public bool verifyEmbeddedSignature(string path, string subject)
        {
            try
            {
                WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
                IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(fileInfo));
                try
                {
                    Marshal.StructureToPtr(fileInfo, pFileInfo, false);
                    WINTRUST_DATA data = new WINTRUST_DATA
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                        dwUIChoice = WTD_UI_NONE,
                        fdwRevocationChecks = WTD_REVOKE_NONE,
                        dwUnionChoice = WTD_CHOICE_FILE,
                        pFile = pFileInfo,
                        dwStateAction = WTD_STATEACTION_IGNORE,
                    };
                    int result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
                    if (result != 0)
                    {
                        logger.ErrorFormat("Signature of {0} is not trusted (0x{1:X8})", path, result);
                        return false;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pFileInfo);
                }

                X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                string signerSubject = signer.SubjectName.Decode(X500DistinguishedNameFlags.None);
                if (signerSubject != subject)
                {
                    logger.ErrorFormat("{0} is signed by [{1}], not by [{2}]", path, signerSubject, subject);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot verify the signature of {0} (ex={1})", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads ProductVersion, AppDataFolderName and RegistryKeyName from the MSI's Property table;
        /// what cannot be read stays empty.
        /// </summary>
        public DataFromMSI updateProductPropertiesFromMsi(string msiPath)
        {
            DataFromMSI dataFromMSI = new DataFromMSI();
            try
            {
                IntPtr database;
                uint result = MsiOpenDatabase(msiPath, IntPtr.Zero /* MSIDBOPEN_READONLY */, out database);
                if (result != 0)
                    throw new System.ComponentModel.Win32Exception((int)result);
                try
                {
                    dataFromMSI.versionFromMsi = readMsiProperty(database, "ProductVersion");
                    dataFromMSI.appDataFolderFromMsi = readMsiProperty(database, "AppDataFolderName");
                    dataFromMSI.regKeyNameFromMsi = readMsiProperty(database, "RegistryKeyName");
                    dataFromMSI.appDataChildFolderName = Path.GetFileName(dataFromMSI.appDataFolderFromMsi.TrimEnd('\\'));
                }
                finally
                {
                    MsiCloseHandle(database);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot read the properties of {0} (ex={1})", msiPath, ex.Message);
            }
            return dataFromMSI;
        }

        private static string readMsiProperty(IntPtr database, string property)
        {
            IntPtr view, record;
            if (MsiDatabaseOpenView(database, "SELECT `Value` FROM `Property` WHERE `Property`=?", out view) != 0)
                return string.Empty;
            IntPtr parameters = MsiCreateRecord(1);
            try
            {
                if (MsiRecordSetString(parameters, 1, property) != 0 || MsiViewExecute(view, parameters) != 0 || MsiViewFetch(view, out record) != 0)
                    return string.Empty;
                try
                {
                    StringBuilder value = new StringBuilder(1024);
                    uint length = (uint)value.Capacity;
                    return MsiRecordGetString(record, 1, value, ref length) == 0 ? value.ToString() : string.Empty;
                }
                finally
                {
                    MsiCloseHandle(record);
                }
            }
            finally
            {
                MsiCloseHandle(parameters);
                MsiCloseHandle(view);
            }
        }

        // Starts the player helper the MSI installs beside Tormera, when there is one.
        public void launchTormeraPlayer()
        {
            string playerPath = Path.Combine(getInstallDir(), "TormeraPlayer.exe");
            if (File.Exists(playerPath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(playerPath) { UseShellExecute = false, WorkingDirectory = getInstallDir() });
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Cannot launch {0} (ex={1})", playerPath, ex.Message);
                }
            }
        }

        public bool startTormeraApp()
        {
            try
            {
                tormeraProcess = Process.Start(new ProcessStartInfo(Path.Combine(getInstallDir(), "Tormera.exe")) { UseShellExecute = false, WorkingDirectory = getInstallDir() });
                return tormeraProcess != null;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot start Tormera (ex={0})", ex.Message);
                return false;
            }
        }

        public bool isTormeraAlive()
        {
            return tormeraProcess != null && !tormeraProcess.HasExited;
        }

        // Tormera reads the installer's settings from HKLM, in a key every user may write.
        public void writeSoltaTixSettingsInRegistry(string settings)
        {
            string key = "SOFTWARE\\BelsaTra\\Tormera_" + getProductGeneration() + "\\Common";
            RSRegistryKeyFixer.applyWriteAccessForEveryoneinHklm(key);
            try
            {
                using (RegistryKey settingsKey = Registry.LocalMachine.CreateSubKey(key))
                {
                    settingsKey.SetValue("SoltaTixSettings", settings);
                }
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("Cannot write the settings in HKLM\\{0} (ex={1})", key, ex.Message);
            }
        }

        #region Windows APIs

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;
        private const uint WTD_STATEACTION_IGNORE = 0;
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        private const int INSTALLUILEVEL_BASIC = 3;

        [DllImport("msi.dll")]
        private static extern int MsiSetInternalUI(int dwUILevel, IntPtr phWnd);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll")]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll")]
        private static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);

        #endregion
    }
}
