/*
 * Declares the dbghelp.dll MiniDumpWriteDump entry point, which writes a dump of a process into an
 * open file handle, along with the flag set that chooses what the dump contains.
 */
namespace RenveDex.ApplicationManagement.WINAPI
{
    using System;
    using System.Runtime.InteropServices;

    public static class Dbghelp
    {
        /// <summary>
        /// The bool result reports success; the process handle and its id must name the same
        /// process, and hFile must be open for writing.
        /// </summary>
        [DllImport("dbghelp.dll")]
        public static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, MINIDUMP_TYPE DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

        /// <summary>
        /// Each member is a single bit meant to be ORed, e.g. MiniDumpWithDataSegs |
        /// MiniDumpWithHandleData gives 5, while MiniDumpNormal (0) adds nothing to a combination.
        /// </summary>
        [Flags]
        public enum MINIDUMP_TYPE
        {
            MiniDumpNormal = 0,
            MiniDumpWithDataSegs = 1,
            MiniDumpWithFullMemory = 2,
            MiniDumpWithHandleData = 4,
            MiniDumpFilterMemory = 8,
            MiniDumpScanMemory = 0x10,
            MiniDumpWithUnloadedModules = 0x20,
            MiniDumpWithIndirectlyReferencedMemory = 0x40,
            MiniDumpFilterModulePaths = 0x80,
            MiniDumpWithProcessThreadData = 0x100,
            MiniDumpWithPrivateReadWriteMemory = 0x200,
            MiniDumpWithoutOptionalData = 0x400,
            MiniDumpWithFullMemoryInfo = 0x800,
            MiniDumpWithThreadInfo = 0x1000,
            MiniDumpWithCodeSegs = 0x2000,
            MiniDumpWithoutAuxiliaryState = 0x4000,
            MiniDumpWithFullAuxiliaryState = 0x8000,
            MiniDumpWithPrivateWriteCopyMemory = 0x10000,
            MiniDumpIgnoreInaccessibleMemory = 0x20000,
            MiniDumpWithTokenInformation = 0x40000
        }
    }
}
