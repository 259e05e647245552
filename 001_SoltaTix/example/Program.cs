/*
 * SoltaTixExample: does the installer window's part around InstallerSteps: reads SoltaTix.ini,
 * creates the view data, CiceApp and the steps, ticks them every TIMER_TICK ms printing step text
 * and percentage until they exit, and prints the exit reason. An archive already on disk is
 * extracted as it is; otherwise it is downloaded first. Ctrl+C cancels.
 */
using System;
using System.IO;
using System.Threading;
using SoltaTix;
using SoltaTixManaged;

namespace SoltaTixExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: SoltaTixExample.exe SoltaTix.ini archive");
                return 2;
            }

            ConfigFile configFile = ConfigFile.loadConfigFile(args[0]);
            CiceApp iceApp = new CiceApp();
            ViewDependentData.createInstance(configFile, iceApp.getProductGeneration());
            Console.WriteLine("Installing {0} from {1}", ViewDependentData.Instance.ProductName, ViewDependentData.Instance.MsiFileName);

            InstallerSteps installerSteps = new InstallerSteps(iceApp, AppDomain.CurrentDomain.BaseDirectory, Path.GetFullPath(args[1]), File.Exists(args[1]), new InstallerLoggingAPI());
            installerSteps.setStepDisplayTextAndProgress(InstallStep.DownloadInProgress, 30, "Downloading the setup");
            installerSteps.setStepDisplayTextAndProgress(InstallStep.ExtractInstallprepInProgress, 40, "Extracting the setup");
            installerSteps.setStepDisplayTextAndProgress(InstallStep.UpdateMSIFile, 45, "Preparing the setup");
            installerSteps.setStepDisplayTextAndProgress(InstallStep.DotNetInProgress, 60, "Installing .NET Framework");
            installerSteps.setStepDisplayTextAndProgress(InstallStep.VCRedistInProgress, 65, "Installing the Visual C++ runtime");
            installerSteps.setStepDisplayTextAndProgress(InstallStep.MSIInProgress, 95, "Installing " + ViewDependentData.Instance.ProductName);
            installerSteps.setStepDisplayTextAndProgress(InstallStep.TormeraStarted, 100, "Starting " + ViewDependentData.Instance.ProductName);

            ExitReason? exitReason = null;
            installerSteps.actionExitInstaller = reason => exitReason = reason;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; installerSteps.cancelInstaller(); };

            while (exitReason == null)
            {
                installerSteps.onTimerTick();
                Console.WriteLine("{0,3}% {1} {2}", installerSteps.CurrentProgressPercentage, installerSteps.CurrentStepInfo, installerSteps.CurrentStepAdditionalInfo);
                Thread.Sleep(InstallerSteps.TIMER_TICK);
            }
            installerSteps.cleanup();

            Console.WriteLine("Exit reason: {0}", exitReason);
            return exitReason == ExitReason.Success ? 0 : 1;
        }
    }
}
