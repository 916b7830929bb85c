/*
 * Splits a command-line string into arguments using the Windows shell's own parsing, through
 * P/Invoke to shell32, and frees the native block with LocalFree. It also declares a delegate type
 * for window message handlers, built on the WM enum.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.ComponentModel;

namespace OStudioFramework
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;
                // The native call returns a single block holding numArgs pointers to Unicode
                // strings. Each string is copied into managed memory before the block is freed.
                argv = _CommandLineToArgvW(cmdLine, out numArgs);

                // argv is NULL? Throw exception corresponding to last error.
                if (argv == IntPtr.Zero)
                    throw new Win32Exception();

                var result = new string[numArgs];

                for (int i = 0; i < numArgs; i++)
                {
                    // Entry i sits at byte offset i times the pointer size, e.g. entry 2 is at
                    // offset 16 in a 64-bit process.
                    IntPtr pStr = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(pStr);
                }
                return result;
            }
            finally
            {
                // Runs on success and on failure; when argv is still zero nothing is allocated to
                // free.
                _LocalFree(argv);
            }
        }

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] String cmdLine, out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }

    /// <summary>
    /// Window message identifiers.
    /// </summary>
    internal enum WM
    {
    }
}
