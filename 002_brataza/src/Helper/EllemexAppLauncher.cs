/*
 * Starts NCC.exe from the folder that the configuration gives for the NCC application id, passing
 * STARTPAGE=UPDATE. It also opens existing files or folders with their default shell handler.
 */
using brataza.EllemexConfiguration;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace brataza.Helper
{
    sealed class EllemexAppLauncher
    {
        static EllemexAppLauncher()
        {
        }

        public static void LaunchNCC()
        {
            var path = Path.Combine(EllemexConfigAccessor.Instance.GetEllemexApplicationLocation(EllemexConfigAccessor.EllemexApplicationId.NCC), "NCC.exe");
            Logger.Log("Launch NCC from " + path);
            Process.Start(path, "STARTPAGE=UPDATE");
        }

        public static void OpenFileOrFolder(string path)
        {
            // Blank or nonexistent paths are ignored without logging, so nothing is started for
            // them.
            if (!string.IsNullOrWhiteSpace(path)
            && (Directory.Exists(path) || File.Exists(path)))
            {
                Logger.Log("Open file or folder at " + path);
                Process.Start(path);
            }
        }
    }
}
