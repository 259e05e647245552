/*
 * The installer's log: errors the steps report, and when each step starts, fails to start or ends.
 */
using System;
using log4net;
using SoltaTixManaged;

namespace SoltaTix
{
    public interface ILoggingAPI
    {
        void reportError(string error);
    }

    public class InstallerLoggingAPI : ILoggingAPI
    {
        private static ILog logger = LogManager.GetLogger("SoltaTix");
        private static DateTime stepStarted = DateTime.Now;

        public void reportError(string error)
        {
            logger.Error(error);
        }

        public static void logStepStarting()
        {
            stepStarted = DateTime.Now;
            logger.InfoFormat("STEP {0} starting", InstallerSteps.currentStep);
        }

        public static void logStepFailedToStart()
        {
            logger.ErrorFormat("STEP {0} failed to start", InstallerSteps.currentStep);
        }

        public static void onStepEnded(ExitReason exitReason)
        {
            logger.InfoFormat("STEP {0} ended with {1} after {2} ms", InstallerSteps.currentStep, exitReason, (int)(DateTime.Now - stepStarted).TotalMilliseconds);
        }
    }
}
