/*
 * Grants the Everyone group read and write rights on a key under HKLM, creating the key if it is
 * absent, and reports success as a bool while logging any failure.
 */
using System;
using Microsoft.Win32;
using System.IO;
using log4net;
using System.Security.AccessControl;
using System.Security.Principal;


namespace SoltaTix
{
    class RSRegistryKeyFixer
    {
        static ILog logger = LogManager.GetLogger("SoltaTix");

        public static bool applyWriteAccessForEveryoneinHklm(string key)
        {
            // Let us get access rights for any user...
            SecurityIdentifier worldSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Translation yields the Everyone account name in the system's language; it runs
            // before the try, so a failure here reaches the caller instead of returning false.
            NTAccount worldUserName = worldSID.Translate(typeof(NTAccount)) as NTAccount;
            try
            {
                using (RegistryKey rsInstKey = Registry.LocalMachine.CreateSubKey(key, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    RegistrySecurity accessControl = rsInstKey.GetAccessControl();
                    // The inheritance flags carry the rule down to subkeys created under this key.
                    RegistryAccessRule rule = new RegistryAccessRule(
                        worldUserName.ToString(),
                        RegistryRights.ReadKey | RegistryRights.WriteKey,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow
                    );
                    accessControl.AddAccessRule(rule);
                    // The added rule lives only in the in-memory copy until this call writes it
                    // back to the key.
                    rsInstKey.SetAccessControl(accessControl);
                    return true;
                }
            }
            catch (Exception exception)
            {
                logger.Error("FAILED applying access rights for Everyone in HKLM\\" + key + ", ex=" + exception.Message);
            }
            return false;
        }
    }
}
