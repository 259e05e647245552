/*
 * Opens a URI through the shell's default handler via a shared singleton instance; any launch
 * failure is caught and logged to the general channel instead of reaching the caller.
 */
using brataza.Helper;
using System;
using System.Windows;

namespace brataza
{
    public class BrowserUri: IBrowseUri
    {
        private static BrowserUri _instance = new BrowserUri();
        public static BrowserUri Instance { get { return _instance; } }
        public void Browse(string uri)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
            }
            catch (Exception ex)
            {
                Logger.Log("Can not LaunchUri, \n" + ex.ToString(), "general");
            }
        }
    }
}
