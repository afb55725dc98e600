/*
 * Sends raw bytes, such as ESC/POS commands, to a named Windows printer through the spooler API in
 * winspool.drv. SendBytesToPrinter copies the bytes into unmanaged memory, opens the printer named
 * by PrinterName, and runs one document of one page around a single WritePrinter call. Each step
 * is closed only if it was opened. The result is false when a spooler step fails or throws.
 */
using System;
using System.Runtime.InteropServices;

namespace Fendanor.Utility
{
    /// <summary>
    /// 向 Windows 打印机发送原始数据（ESC/POS 指令），经打印后台 winspool.drv
    /// </summary>
    public class PrinterUtility
    {
        #region winspool.drv
        /// <summary>
        /// Mirrors the spooler's DOC_INFO_1 structure field by field, as ANSI strings, so
        /// StartDocPrinterA can take it by reference with level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);
        #endregion

        #region 属性
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string PrinterName { get; set; }
        #endregion

        #region 发送
        /// <summary>
        /// 把字节发送到打印机，失败返回 false
        /// </summary>
        public bool SendBytesToPrinter(byte[] bytes)
        {
            IntPtr hPrinter;
            int dwWritten = 0;
            bool bSuccess = false;
            DOCINFOA di = new DOCINFOA();
            di.pDocName = "Fendanor";
            // The RAW data type makes the spooler hand the bytes to the printer unchanged instead
            // of rendering them through the driver; pOutputFile stays null, so output goes to the
            // printer, not to a file.
            di.pDataType = "RAW";
            // A null array throws here, outside the try, so the exception reaches the caller
            // instead of the log.
            IntPtr pBytes = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, pBytes, bytes.Length);
            try
            {
                // Open, start document, start page, write, end page, end document, close: each end
                // or close call runs only when its matching start succeeded.
                if (OpenPrinter(PrinterName, out hPrinter, IntPtr.Zero))
                {
                    if (StartDocPrinter(hPrinter, 1, di))
                    {
                        if (StartPagePrinter(hPrinter))
                        {
                            // The result is WritePrinter's return value alone, so a failed
                            // OpenPrinter, StartDocPrinter or StartPagePrinter leaves it false.
                            bSuccess = WritePrinter(hPrinter, pBytes, bytes.Length, out dwWritten);
                            EndPagePrinter(hPrinter);
                        }
                        EndDocPrinter(hPrinter);
                    }
                    ClosePrinter(hPrinter);
                }
            }
            catch (Exception e)
            {
                AppUtility.LogError(GetType(), e);
                bSuccess = false;
            }
            finally
            {
                Marshal.FreeCoTaskMem(pBytes);
            }
            return bSuccess;
        }
        #endregion
    }
}
