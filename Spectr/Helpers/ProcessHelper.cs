/*
 * Brings the main window of each running EXCEL process to the foreground and posts it a WM_KEYDOWN
 * with key code 0x1B; return values of both calls are ignored.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;

namespace Spectr.Helpers
{
    public static class ProcessHelper
    {
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(nint hWnd);

        [DllImport("USER32.dll")]
        private static extern int PostMessage(nint hWnd, int msg,nint wParam,nint lParam);
        private const int WM_KEYDOWN = 0x100;

        public static void ExcelTakeFocus()
        {
            var arrProcess = Process.GetProcessesByName("EXCEL");
            foreach (var hWnd in arrProcess.Select(a => a.MainWindowHandle))
            {
                SetForegroundWindow(hWnd);
                PostMessage(hWnd, WM_KEYDOWN, (nint)0x1B, IntPtr.Zero);
            }
        }
    }
}
