using System;
using System.Runtime.InteropServices;

namespace Obrotro.MSILogAnalyzer
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Win32 SYSTEM_INFO; only wProcessorArchitecture is read by the tool.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        /// <summary>
        /// Library named without ".dll" so that Mono, which maps kernel32.dll to its own runtime,
        /// loads the libkernel32.so placed beside the program.
        /// </summary>
        [DllImport("kernel32")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
    }
}
