// Stand-in for System.Security.Principal.WindowsIdentity, compiled into the library on other systems
// than Windows only: Mono leaves WindowsIdentity.User unimplemented. The current Unix user stands in
// for the Windows account, with the SID that Unix users are given in Windows, S-1-22-1-<uid>.
using System.Globalization;
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    internal sealed class WindowsIdentity
    {
        [DllImport("libc")]
        private static extern uint getuid();

        private WindowsIdentity(string name, SecurityIdentifier user)
        {
            Name = name;
            User = user;
        }

        internal string Name { get; private set; }

        internal SecurityIdentifier User { get; private set; }

        internal static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity(Environment.UserName,
                new SecurityIdentifier(string.Format(CultureInfo.InvariantCulture, "S-1-22-1-{0}", getuid())));
        }
    }
}
