using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PrimoSet
{
    /// <summary>
    /// The printer side and the caller run in different sessions or accounts, and share the
    /// settings folder under ApplicationData (PrimoShellSet.xml and the log live there).
    /// </summary>
    public class LaunchInDiffSess
    {
        /// <summary>
        /// Grants Everyone (WorldSid) full control of the shared folder, inherited by its files and
        /// subfolders. Returns false when that fails.
        /// </summary>
        public static bool SetUserAccess()
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PrimoPDF");
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                FileSystemAccessRule fsar =
                new FileSystemAccessRule(
                sid,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

                dSecurity.AddAccessRule(fsar);
                dInfo.SetAccessControl(dSecurity);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
