/*
 * The installer's steps in the order InstallerSteps moves through them, and the reasons it ends with.
 */
namespace SoltaTixManaged
{
    public enum InstallStep
    {
        Undefined,
        DownloadInProgress,
        ExtractInstallprepInProgress,
        UpdateMSIFile,
        DotNetInProgress,
        VCRedistInProgress,
        MSIInProgress,
        TormeraStarted,
    }

    public enum ExitReason
    {
        Success,
        CannotDownloadArchive,
        CannotStartMSIInstaller,
        UnknownFailure,
        CannotStartTormera,
        TormeraCrashed,
        Canceled,
    }
}
