/*
 * These are user32 P/Invoke declarations and SetWindowPos constants. ShowWindowTopMost uses them
 * to put a window into or out of the topmost z-order band and bring it to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// SetWindowPos(
    ///   Int32,    // handle to window
    ///   Int32,    // placement-order handle
    ///   Int32,    // horizontal position
    ///   Int32,    // vertical position
    ///   Int32,    // width
    ///   Int32,    // height
    ///   UInt32    // window-positioning options
    ///   );
    /// </summary>
    public class Win32API
    {
        /// <summary>
        /// The negative values are passed as special hWndInsertAfter handles. The SWP_ values are
        /// flags that can be combined with '|'.
        /// </summary>
        public const int HWND_TOPMOST = -1;
        public const int HWND_NOTOPMOST = -2;
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        public const int SWP_NOZORDER = 0x0004;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int SWP_SHOWWINDOW = 0x0040;
        public const int SWP_HIDEWINDOW = 0x0080;
        public const int SWP_DRAWFRAME = 0x0020;

        [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd); //WINAPI : BOOL WINAPI SetForegroundWindow(_In_  HWND hWnd);
        
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(
             IntPtr hWnd,             // 窗体句柄
             IntPtr hWndInsertAfter,  // 窗体插入位置
             int X,              // 窗体横坐标
             int Y,              // 窗体纵坐标
             int cx,             // 窗体宽度
             int cy,             // 窗体高度
             int uFlags          // 窗体定位标志
        );

        /// <summary>
        /// With SWP_NOMOVE and SWP_NOSIZE set, the zero position and size arguments are ignored.
        /// The combined flag value is 0x0053. Both return values are discarded.
        /// </summary>
        public static void ShowWindowTopMost(IntPtr handle, bool enabled)
        {
            SetWindowPos(
                handle
                , enabled ? (IntPtr)HWND_TOPMOST : (IntPtr)HWND_NOTOPMOST
                , 0
                , 0
                , 0
                , 0
                , SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW | SWP_NOACTIVATE);

            // This runs after SWP_NOACTIVATE, so the window can still be activated here even
            // though SetWindowPos itself did not activate it.
            SetForegroundWindow(handle);
        }
    }
}
