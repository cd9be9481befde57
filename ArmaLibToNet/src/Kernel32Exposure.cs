using System;
using System.Runtime.InteropServices;

namespace ArmaLibToNet
{
    /// <summary>
    /// The kernel32 calls that ScriptLink uses for the named pipe. Counts come back in byte
    /// buffers, and the template handle and overlapped arguments are passed as 0.
    /// </summary>
    internal static class Kernel32Exposure
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            byte[] lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        public static extern bool PeekNamedPipe(IntPtr hNamedPipe, byte[] lpBuffer, uint nBufferSize,
            byte[] lpBytesRead, byte[] lpTotalBytesAvail, byte[] lpBytesLeftThisMessage);

        [DllImport("kernel32.dll")]
        public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
            byte[] lpNumberOfBytesRead, uint lpOverlapped);

        [DllImport("kernel32.dll")]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            byte[] lpNumberOfBytesWritten, uint lpOverlapped);

        [DllImport("kernel32.dll")]
        public static extern bool FlushFileBuffers(IntPtr hFile);
    }
}
