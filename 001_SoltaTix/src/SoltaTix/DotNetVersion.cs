/*
 * Whether the .NET Framework setup in the archive must run: it does unless the registry shows
 * .NET Framework 4.8 (release 528040) or later.
 */
using Microsoft.Win32;

namespace SoltaTix
{
    public static class DotNetVersion
    {
        private const int ourDotNetRelease = 528040;

        public static bool ShouldInstallOurDotNetVersion
        {
            get
            {
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey ndpKey = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    object release = ndpKey?.GetValue("Release");
                    return !(release is int) || (int)release < ourDotNetRelease;
                }
            }
        }
    }
}
