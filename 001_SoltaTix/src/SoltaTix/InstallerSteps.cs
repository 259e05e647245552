/*
 * Runs a staged installer that a UI timer drives: each onTimerTick polls whether the current
 * InstallStep has finished, and if so moves to the next step and starts it. The steps are
 * download, extract, update the MSI, runtimes, MSI install and app launch. Long work runs on
 * background tasks or through iceApp process threads, and the results come back through fields
 * guarded by locks or marked volatile, which the tick thread polls. Progress is kept in bands
 * between per-step percentages registered with setStepDisplayTextAndProgress. It ends by calling
 * actionExitInstaller with a success, failure or cancel reason.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using SoltaTixManaged;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Net.Http;
using Microsoft.Win32;
using System.Security.Principal;
using log4net;
using System.IO.Pipes;


namespace SoltaTix
{
    public class InstallerSteps
    {
        /// <summary>
        /// Timer interval the caller is expected to use, in milliseconds going by its value; this
        /// class only reacts to the ticks it receives.
        /// </summary>
        public const int TIMER_TICK = 500;

        /// <summary>
        /// Percentage of the remaining gap to the step's maximum that is added on each tick while a
        /// step has no measurable progress.
        /// </summary>
        private const int increaseProgressAtTimerTick = 5;
        private CiceApp iceApp = null;
        /// <summary>
        /// Callback that ends the installer; it must be set before the first tick, because every
        /// failure, cancel and success path invokes it.
        /// </summary>
        public Action<ExitReason> actionExitInstaller = null;
        private string sfxArchivePath = string.Empty;
        private bool skipDownloadArchiveStep = false;
        private bool DEBUG_UseUnpackedFolder = false;

        private ILoggingAPI loggingAPI = null;
        private readonly ConfigFile configFile = ConfigFile.Instance;

        private readonly object locker = new object();
        private string currentStepInfo = string.Empty;
        private string currentStepAdditionalInfo = string.Empty;

        public int CurrentProgressPercentage { get; private set; }  = 0;

        private string extractSFXDir = string.Empty;
        private int currentStepMinPercentage = 0;
        private int currentStepMaxPercentage = 0;
        private object sfxArchive_Synch = new object();
        /// <summary>
        /// Any value above 100 means that no download percentage is known yet, so onTimerTick uses
        /// the eased progress instead; downloadArchive overwrites it with 0–100 from the background
        /// task.
        /// </summary>
        private volatile byte sfxArchive_DownloadedPercentage = 111;
        /// <summary>
        /// Stays null until downloadAndCheckArchive finishes; it is guarded by sfxArchive_Synch
        /// because the download task writes it while the timer tick reads it.
        /// </summary>
        private ExitReason? sfxArchiveDownloadEnded = null;
        private CancellationTokenSource downloadTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set by the UpdateMSIFile step; runPostMSISteps reads it later, so that step must have
        /// run before the MSI step finishes.
        /// </summary>
        private DataFromMSI dataFromMSI = null;
        private bool canceledUnpacking = false;
        /// <summary>
        /// Maps each step to its display text and to the progress percentage the step ends at.
        /// </summary>
        private Dictionary<InstallStep, KeyValuePair<string, int>> stepDisplayTexts = new Dictionary<InstallStep, KeyValuePair<string, int>>();

        /// <summary>
        /// Static, so all instances share the step; the step sequence relies on the enum's declared
        /// order, because the code advances it with ++.
        /// </summary>
        public static InstallStep currentStep { get; private set; } = InstallStep.Undefined;

        public static bool useEllemexLicense = false;

        private static ILog logger = LogManager.GetLogger("SoltaTix");

        /// <summary>
        /// The step runs against a pre-unpacked folder when DEBUG_SoltaTixArchive exists under
        /// appFolder; otherwise it extracts into a fixed subfolder of the user temp directory.
        /// </summary>
        public InstallerSteps(CiceApp iceApp, string appFolder, string sfxArchivePath, bool skipDownloadArchiveStep, ILoggingAPI loggingAPI) {
            this.iceApp = iceApp;
            this.sfxArchivePath = sfxArchivePath;
            this.skipDownloadArchiveStep = skipDownloadArchiveStep;
            this.loggingAPI = loggingAPI;

            string debugUnpackedFolder = appFolder + "\\DEBUG_SoltaTixArchive\\";
            DEBUG_UseUnpackedFolder = Directory.Exists(debugUnpackedFolder);
            extractSFXDir = DEBUG_UseUnpackedFolder ? debugUnpackedFolder : Path.Combine(Path.GetTempPath(), "Tormera\\TempSFX");
        }

        /// <summary>
        /// Locked because the pipe reader task writes it from a background thread while the UI side
        /// reads it.
        /// </summary>
        public string CurrentStepInfo
        {
            get
            {
                lock (locker)
                {
                    return currentStepInfo;
                }
            }
            private set
            {
                lock (locker)
                {
                    currentStepInfo = value;
                }
            }
        }

        public string CurrentStepAdditionalInfo
        {
            get
            {
                lock (locker)
                {
                    return currentStepAdditionalInfo;
                }
            }
            private set
            {
                lock (locker)
                {
                    currentStepAdditionalInfo = value;
                }
            }
        }

        /// <summary>
        /// Later calls for the same step overwrite earlier ones; a step with no entry keeps the
        /// previous text and percentage band.
        /// </summary>
        public void setStepDisplayTextAndProgress(InstallStep step, int maxPercentage, string text)
        {
            stepDisplayTexts[step] = new KeyValuePair<string, int>(text, maxPercentage);
        }

        /// <summary>
        /// Returns false once the installer has been told to exit, so that the caller can stop
        /// ticking; it returns true while installation continues.
        /// </summary>
        public bool onTimerTick()
        {
            ExitReason exitReason = ExitReason.Success;
            if (isStepFinished(currentStep, ref exitReason))
            {
                InstallerLoggingAPI.onStepEnded(exitReason);

                // A failed runtime step is the one failure that does not end the installer; the
                // sequence goes on to the next step.
                if (exitReason != ExitReason.Success && currentStep != InstallStep.DotNetInProgress)
                {
                    // The setup below would have failed anyway. 
                    actionExitInstaller(exitReason);
                    return false;
                }


                switch (currentStep)
                {
                    case InstallStep.MSIInProgress:
                        runPostMSISteps();
                        break;
                    case InstallStep.TormeraStarted:
                        actionExitInstaller(ExitReason.Success);
                        return false;
                }

                // Snaps progress to the end of the finished step's band before the next band is
                // computed.
                CurrentProgressPercentage = currentStepMaxPercentage;

                // move to next step
                currentStep++;

                //skip when needed
                switch (currentStep)
                {
                    case InstallStep.DownloadInProgress:
                        // With the debug folder present, both download and extraction are skipped,
                        // because the files are already unpacked; with skipDownloadArchiveStep
                        // only the download is skipped, and the existing archive at sfxArchivePath
                        // is extracted.
                        if (skipDownloadArchiveStep || this.DEBUG_UseUnpackedFolder) 
                            currentStep = this.DEBUG_UseUnpackedFolder ? InstallStep.UpdateMSIFile : InstallStep.ExtractInstallprepInProgress;
                        break;
                    case InstallStep.DotNetInProgress:
                        // This skip happens before startCurrentStep, so the runtime installer is
                        // never launched when it is not needed.
                        if (!DotNetVersion.ShouldInstallOurDotNetVersion)
                            currentStep++;
                        break;
                }


                if (stepDisplayTexts.ContainsKey(currentStep))
                {
                    CurrentStepInfo = stepDisplayTexts[currentStep].Key;
                    // The new band starts where the previous one ended; for example, if the
                    // previous max was 30 and this step's value is 60, progress runs from 30 to
                    // 60.
                    currentStepMinPercentage = currentStepMaxPercentage;
                    currentStepMaxPercentage = stepDisplayTexts[currentStep].Value;
                }

                InstallerLoggingAPI.logStepStarting();

                if (!startCurrentStep())
                {
                    InstallerLoggingAPI.logStepFailedToStart();
                    actionExitInstaller(ExitReason.UnknownFailure);
                    return false;
                }
            }
            else //not finished
            {
                bool increaseTransparently = true;
                // Download progress is mapped into the band: with min 10, max 40 and 50%
                // downloaded, the result is 10 + 50*30/100 = 25.
                if (currentStep == InstallStep.DownloadInProgress && sfxArchive_DownloadedPercentage <= 100)
                {
                    CurrentProgressPercentage = currentStepMinPercentage + 
                        (sfxArchive_DownloadedPercentage * (currentStepMaxPercentage - currentStepMinPercentage)) / 100;

                    CurrentStepAdditionalInfo = string.Format("{0}%", sfxArchive_DownloadedPercentage);
                    increaseTransparently = false;
                }

                if (increaseTransparently)
                {
                    // Eases toward the maximum without reaching it: with max 60 and current 20,
                    // this adds 5*40/100 = 2, giving 22. Once the gap is under 20, integer
                    // division adds 0, so progress stays where it is.
                    CurrentProgressPercentage += (increaseProgressAtTimerTick * (currentStepMaxPercentage - CurrentProgressPercentage)) / 100;

                    CurrentStepAdditionalInfo = string.Empty;
                }
            }
            return true;
        }

        /// <summary>
        /// Streams the response to filePath in 4 KB chunks and updates the shared percentage as it
        /// goes. Every exception is reported through loggingAPI and none is rethrown, so the caller
        /// has to judge success by the file alone.
        /// </summary>
        public async Task downloadArchive(string url, string filePath, CancellationToken token)
        {
            try
            {

                using (FileStream archive = File.Create(filePath))
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // can be read chunk by chunk and progress reported while it downloads.
                        using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            // With no Content-Length the value is -1, the percentage is never
                            // written, and the tick keeps the eased progress.
                            long totalSize = response.Content.Headers.ContentLength ?? -1;

                            using (Stream stream = await response.Content.ReadAsStreamAsync())
                            {
                                long totalRead = 0;
                                byte[] buffer = new byte[4096];
                                bool isMoreToRead = true;

                                do
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        break;
                                    }

                                    // The token is also passed to the read, so a cancel can
                                    // interrupt a read that is waiting on the network, not only
                                    // the check at the top of the loop.
                                    int read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                                    if (read == 0)
                                    {
                                        isMoreToRead = false;
                                    }
                                    else
                                    {
                                        archive.Write(buffer, 0, read);

                                        totalRead += read;
                                        if (totalSize > 0)
                                            sfxArchive_DownloadedPercentage = (byte)Math.Min(100, (100 * totalRead / totalSize));
                                    }
                                }
                                while (isMoreToRead);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.loggingAPI.reportError("Archive download error " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a background task started by startCurrentStep. Whatever the outcome, it always
        /// ends by publishing an ExitReason, which is how isStepFinished learns that the download
        /// step is over.
        /// </summary>
        async Task downloadAndCheckArchive(string url, string filePath, CancellationToken token)
        {
            await downloadArchive(url, filePath, token);
            // A missing archive, e.g. one that could not be created, ends the download step too.
            ExitReason ret = ExitReason.CannotDownloadArchive;
            if (File.Exists(filePath))
            {
                ret = ExitReason.Success;
                string RS_SIGNATURE_RDN_TYPE = "C=DE, S=Sample State, L=Sampletown, O=Tormera AG, OU=Digital ID Class 3 - Microsoft Software Validation v2, CN=Tormera AG";
                // A cancelled download or a file whose embedded signature fails to match is
                // treated as a failed download, and the file is deleted on a best-effort basis.
                if (token.IsCancellationRequested || !iceApp.verifyEmbeddedSignature(filePath, RS_SIGNATURE_RDN_TYPE))
                {
                    ret = ExitReason.CannotDownloadArchive;
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception)
                    { };
                }
            }

            lock (sfxArchive_Synch)
            {
                sfxArchiveDownloadEnded = ret;
            }
        }

        /// <summary>
        /// Returns false only when a step cannot be started at all, which makes onTimerTick exit
        /// with UnknownFailure. Asynchronous steps return right after they launch, and
        /// isStepFinished then reports when they complete.
        /// </summary>
        private bool startCurrentStep()
        {
            switch (currentStep)
            {
                case InstallStep.DownloadInProgress:
                    {
                        string url = string.Format(configFile.DownloadServer + "/retail/?productid=1&view={0}&partnerid={1}&package={2}&affiliate={3}&regtype=0&version={4}&installer=sfx&downloadTry=1",
                            (int)configFile.TormeraView,
                            configFile.PartnerId,
                            iceApp.getProductGeneration(),
                            configFile.AffiliateId,
                            configFile.ProductVersion
                            );
                        // Started without awaiting; completion is signalled only through
                        // sfxArchiveDownloadEnded.
                        Task.Run(() => downloadAndCheckArchive(url, sfxArchivePath, this.downloadTokenSource.Token));
                        return true;
                    }
                case InstallStep.ExtractInstallprepInProgress:
                    {
                        // Clears any earlier extraction so that stale files do not mix with the
                        // new archive contents.
                        if (Directory.Exists(this.extractSFXDir))
                        {
                            Directory.Delete(this.extractSFXDir, true);
                        }
                        Directory.CreateDirectory(this.extractSFXDir);

                        logger.Info("STEP unpack setup archive");
                        return iceApp.launchProcess(sfxArchivePath, string.Format("-d\"{0}\" -s", extractSFXDir), false);
                    }
                case InstallStep.UpdateMSIFile:
                    {
                        var msiPath = Path.Combine(extractSFXDir, ViewDependentData.Instance.MsiFileName);
                        if (!File.Exists(msiPath))
                        {
                            logger.ErrorFormat("Cannot find .msi file : [{0}]", msiPath);
                            return false;
                        }

                        // update MSI File                        
                        logger.Info("STEP update MSI file" + msiPath);                        
                        // The work here is synchronous, which is why isStepFinished reports
                        // UpdateMSIFile as finished on the very next tick.
                        this.dataFromMSI = iceApp.updateProductPropertiesFromMsi(msiPath);
                        if (!String.IsNullOrEmpty(this.dataFromMSI.versionFromMsi))
                        {
                            // The MSI version is prefixed with "20", so a value of 24.1 becomes
                            // 2024.1.
                            configFile.ProductVersion = "20" + this.dataFromMSI.versionFromMsi;
                        }

                        //now we know the details of ProductPaths and the ProductVersion: write ProductPaths.ini
                        var isTormeraOne = configFile.isTormeraOneProductOrSubproduct();
                        var importFromOlderTormera = isTormeraOne ? "true" : "false";

                        string iniFileText =
                            "[Paths]\r\n" +
                            "AppDataFolderName=" + this.dataFromMSI.appDataFolderFromMsi + "\r\n" +
                            "RegistryKeyName=" + this.dataFromMSI.regKeyNameFromMsi + "\r\n" +
                            "ImportFromOlderTormera=" + importFromOlderTormera + "\r\n";
                        var iniFilePath = Path.Combine(extractSFXDir, "ProductPaths.ini");
                        try
                        {
                            // A write failure is only reported; the step still returns true and
                            // the installation goes on.
                            File.WriteAllText(iniFilePath, iniFileText);
                        }
                        catch (Exception e)
                        {
                            loggingAPI.reportError("Failed to write ProductPaths.ini ('" + extractSFXDir + "'), ex=" + e.Message);
                        }

                        return true;
                    }   
                case InstallStep.DotNetInProgress:
                    {
                        logger.Info("Started installing .NET");
                        return iceApp.launchProcess(Path.Combine(extractSFXDir, @"dotNet_setup.exe"), "/q /norestart", true);

                    }
                case InstallStep.VCRedistInProgress:
                    {
                        logger.Info("Started installing VC redistributable");
                        return iceApp.launchProcess(Path.Combine(extractSFXDir, @"vcredist.exe"), "/q /norestart  /install", false);
                    }
                case InstallStep.MSIInProgress:
                    {        
                        return iceApp.step_LaunchPCInstallation(Path.Combine(extractSFXDir, ViewDependentData.Instance.MsiFileName));
                    }
                case InstallStep.TormeraStarted:
                    {
                        // check if the executable is still there (it may have been quarantined)
                        if (!File.Exists(getTormeraExePath()))
                        {
                            loggingAPI.reportError("Cannot find Tormera.exe (maybe is quarantined?)");
                        }
                        else if (iceApp.startTormeraApp())
                        {
                            // Once the app process has started, the pipe server is opened, and
                            // isStepFinished waits on the tormeraIsReady flag it sets.
                            startTormeraClientCommunication();
                            return true;
                        }

                        actionExitInstaller(ExitReason.CannotStartTormera);
                        return true;
                    }
                default:
                    return false;
            }
        }


        private string getTormeraExePath()
        {
            return Path.Combine(iceApp.getInstallDir(), "Tormera.exe");
        }

        /// <summary>
        /// Reports through the ref parameter whether the given step is done and how it ended;
        /// exitReason is read only when the method returns true.
        /// </summary>
        private bool isStepFinished(InstallStep step, ref ExitReason exitReason)
        {
            switch (step)
            {
                // Undefined is the start state, so the first tick always advances into the first
                // real step.
                case InstallStep.Undefined:
                case InstallStep.UpdateMSIFile:
                    exitReason = ExitReason.Success;
                    return true; // go to next step

                case InstallStep.DownloadInProgress:
                    lock (sfxArchive_Synch)
                    {
                        if (sfxArchiveDownloadEnded.HasValue)
                        {
                            exitReason = sfxArchiveDownloadEnded.Value;
                            return true;
                        }
                    }
                    return false;

                case InstallStep.ExtractInstallprepInProgress:
                case InstallStep.DotNetInProgress:
                case InstallStep.VCRedistInProgress:
                case InstallStep.MSIInProgress:                
                    {
                        bool succeeded = false;
                        if (iceApp.isProcessThreadStepFinished(step, ref succeeded))
                        {
                            if (succeeded) exitReason = ExitReason.Success;
                            else exitReason = (step == InstallStep.MSIInProgress ? ExitReason.CannotStartMSIInstaller : ExitReason.UnknownFailure);
                                
                            return true;
                        }
                        return false;
                    }

                case InstallStep.TormeraStarted:
                    // While the process lives, the step ends only when the pipe task marks it
                    // ready; if the process is gone, the installer exits with TormeraCrashed.
                    if (iceApp.isTormeraAlive())
                    {
                        exitReason = ExitReason.Success;
                        return this.tormeraIsReady;
                    }
                    else
                    {
                        actionExitInstaller(ExitReason.TormeraCrashed);
                        return false;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null unless useEllemexLicense is set. A missing key gives null through the ?.
        /// operator, and read errors are logged and also give null. The 32-bit registry view is
        /// opened explicitly.
        /// </summary>
        private string readEllemexLicenseKeyFromRegistry()
        {
           string resultLicense = null;
           if (useEllemexLicense)
           {
                try
                {
                    using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey ellemexKey = localMachineKey.OpenSubKey(@"SOFTWARE\Ellemex\Shared\ProductType", true))
                        {
                            resultLicense = ellemexKey?.GetValue("Tormera2022_80009") as string;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Cannot read the license from Ellemex registry path (ex={0})", ex.Message);
                }
            }
            return resultLicense;
        }

        private void writeInstallPathInRegistryForEllemex()
        {
            string productGeneration = iceApp.getProductGeneration();

            string registryPath = null;
            // Only two views get a registry path: one only when useEllemexLicense is set and the
            // other always. Any other view writes nothing, and a missing key is skipped through ?.
            switch (configFile.TormeraView)
            {
                case ManagedInterfaces.TormeraViewType.TormeraOne:
                    {
                        if (useEllemexLicense)
                            registryPath = "SOFTWARE\\BelsaTra\\Tormera_" + productGeneration + "\\Common";
                        break;
                    }
                case ManagedInterfaces.TormeraViewType.MusicRecorder:
                    {
                        registryPath = "SOFTWARE\\BelsaTra\\MusicRecorder_" + productGeneration + "\\Common";
                        break;
                    }
            }

            if (registryPath != null)
            {
                try
                {
                    using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey ellemexKey = localMachineKey.OpenSubKey(registryPath, true))
                        {
                            ellemexKey?.SetValue("InstallPath", iceApp.getInstallDir());
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorFormat("Cannot write the InstallPath for Ellemex in registry path {0} (ex={1})", registryPath, ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs after the MSI step succeeds and before the app launch step. It needs dataFromMSI
        /// from UpdateMSIFile and the install directory that iceApp reports.
        /// </summary>
        private void runPostMSISteps()
        {
            runAddFirewallExceptions();

            runPostMsiBatchFile();

            iceApp.launchTormeraPlayer();

            // Save Setup INI file to app folder for update process
            ConfigFile.Instance.saveConfigFile(Path.Combine(iceApp.getInstallDir(), @"Update\SoltaTix.ini"));

            writeInstallPathInRegistryForEllemex();

            writeSoltaTixSettingsInRegistry();
        }

        /// <summary>
        /// Builds one comma-separated key=value string, for example
        /// "Language=en,PartnerID=42,FreeForAccount=1", and optional keys are added only when their
        /// config value is set.
        /// </summary>
        private void writeSoltaTixSettingsInRegistry()
        {
            string ellemexSerial = readEllemexLicenseKeyFromRegistry();

            string settings = "Language=" + iceApp.getCurrentLanguage();

            if (configFile.TormeraView != ManagedInterfaces.TormeraViewType.Undefined)
                settings += string.Format(",InstalledTormeraView={0}", (int)configFile.TormeraView);

            if (!String.IsNullOrEmpty(configFile.AffiliateId))
                settings += ",AffiliateID=" + configFile.AffiliateId;
            if (!String.IsNullOrEmpty(configFile.PartnerId))
                settings += ",PartnerID=" + configFile.PartnerId;
            if (configFile.NeedsRetailKeyExchange) settings += ",NeedsRetailKeyExchange=1";
            if (configFile.IsFreeForAccount) settings += ",FreeForAccount=1";

            if (configFile.IsProductActivationDialogNeeded)
                settings += ",ProductActivationDialogNeeded=1";

            if (configFile.AskNameAtProductActivation)
                settings += ",AskNameAtProductActivation=1";

            // A serial found in the registry takes the place of the configured license and always
            // marks login at activation as optional.
            if (String.IsNullOrEmpty(ellemexSerial))
            {
                if (configFile.LoginAtActivationIsOptional)
                    settings = settings + ",LoginAtActivationIsOptional=1";

                if (!String.IsNullOrEmpty(configFile.License))
                    settings = settings + ",InstallerLicense=" + configFile.License;
            }
            else
            {
                settings = settings + ",InstallerLicense=" + ellemexSerial + ",LoginAtActivationIsOptional=1";
            }

            iceApp.writeSoltaTixSettingsInRegistry(settings);
        }

        private void runAddFirewallExceptions()
        {
            // Spaces become underscores so that the folder name reaches the batch file as one
            // argument; the exe path is quoted for the same reason.
            var dotCharAndFolderName = this.dataFromMSI.appDataChildFolderName.Replace(' ', '_');
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = "mynetsh.bat";
            process.StartInfo.Arguments = dotCharAndFolderName + " \"" + getTormeraExePath() + "\"";
            process.StartInfo.CreateNoWindow = true;
            // The process is started and not waited on, so the MSI step completes without waiting
            // for this script to finish.
            process.Start();
        }

        private void runPostMsiBatchFile()
        {
            // This script is optional, and nothing runs when it is absent from the install
            // directory.
            string batFilePath = Path.Combine(iceApp.getInstallDir(), "post_msi.bat");
            if (File.Exists(batFilePath))
            {
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.FileName = batFilePath;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
            }
        }

        /// <summary>
        /// Cancel is offered only for steps that come before the MSI step in the enum order.
        /// </summary>
        public bool IsCancelEnabled
        {
            get
            {
                return currentStep < InstallStep.MSIInProgress;
            }
        }

        /// <summary>
        /// Stops the running step's work first and then exits with Canceled. From the MSI step
        /// onward it does nothing and does not exit.
        /// </summary>
        public void cancelInstaller()
        {
            switch (currentStep)
            {
                case InstallStep.DownloadInProgress:
                    // The download loop sees the token, and downloadAndCheckArchive then deletes
                    // the partial file.
                    this.downloadTokenSource.Cancel();
                    break;
                case InstallStep.ExtractInstallprepInProgress:
                case InstallStep.DotNetInProgress:
                case InstallStep.VCRedistInProgress:
                    iceApp.stopProcessThreadStep(currentStep);
                    break;
                default:
                    return;//disabled
            }
            actionExitInstaller(ExitReason.Canceled);
        }

        public void cleanup()
        {
            // In debug-folder mode the unpacked folder is kept, because the next run uses it in
            // place of extracting again.
            if (!this.DEBUG_UseUnpackedFolder && Directory.Exists(extractSFXDir))
            {
                if (this.canceledUnpacking)
                {
                    return;
                }

                try
                {
                    Directory.Delete(extractSFXDir, true); 
                }
                catch (Exception e)
                {
                    logger.ErrorFormat("Error cleaning up the extract folder {0}, ex='{1}' ", extractSFXDir, e.Message);
                };
            }
        }

        /// <summary>
        /// Runs a one-shot pipe server on a background task. Each non-blank line the app sends
        /// becomes the step text shown by the UI, and tormeraIsReady is set after "READY", after
        /// the pipe closes, or after an IO error, so the TormeraStarted step can still finish if
        /// communication fails.
        /// </summary>
        public void startTormeraClientCommunication()
        {
            Task.Factory.StartNew(
                () =>
                {                    
                    PipeSecurity pipeSecurity = new PipeSecurity();

                    // The world SID grants read/write to every account, so the launched app can
                    // connect whatever account it runs under.
                    var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var sidIdentityReference = sid.Translate(typeof(NTAccount));
                    pipeSecurity.SetAccessRule(new PipeAccessRule(sidIdentityReference, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));


                    // Allows a single instance in message mode, so only one client can connect to
                    // this name at a time.
                    using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(MAIN_PIPE_NAME,
                                                                    PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.WriteThrough,
                                                                    MAIN_PIPE_BUFFER_LENGTH, MAIN_PIPE_BUFFER_LENGTH, pipeSecurity))
                    {
                        try
                        {
                            // Wait for a client to connect
                            pipeServer.WaitForConnection();

                            using (StreamReader reader = new StreamReader(pipeServer))
                            {
                                string line;

                                // We read all lines until we find "READY"
                                while (true)
                                {
                                    line = reader.ReadLine();
                                    if (line == null)
                                    {
                                        //no data
                                        logger.Info("Tormera closed the pipe, will close myself.");
                                        break;
                                    }
                                    else if (line == "READY")
                                    {
                                        logger.Info("Tormera said it is READY, will close myself.");
                                        break;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrWhiteSpace(line))
                                        {
                                            CurrentStepInfo = line;
                                        }
                                    }
                                }
                            }

                        }
                        // Catch the IOException that is raised if the pipe is broken
                        // or disconnected.
                        catch (IOException e)
                        {
                            logger.Error("Error communicating with Tormera: " + e.Message);
                        }

                        // Set after each way of leaving the loop, so isStepFinished can end the
                        // step whether or not "READY" was received.
                        this.tormeraIsReady = true;
                    }
                }
            );

        }


        /// <summary>
        /// Volatile because the pipe task writes it while the timer tick reads it from another
        /// thread.
        /// </summary>
        volatile bool tormeraIsReady = false;
        const string MAIN_PIPE_NAME = "SoltaTixNamedPipe";
        const int MAIN_PIPE_BUFFER_LENGTH = 1024; //buffer size
    }
}
