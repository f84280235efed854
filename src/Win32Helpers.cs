/*
 * Imports the shell32 call that sets this process's explicit AppUserModelID, by which the taskbar
 * groups its windows.
 */
using System.Runtime.InteropServices;

namespace Win32Helpers
{
    public static class Shell
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SetCurrentProcessExplicitAppUserModelID(string appID);
    }
}
