using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Pellenex.SnapnSendLib.Win32
{
    /// <summary>
    /// Managed calls over the Win32 window and screen functions the screen capture uses.
    /// </summary>
    public static class ManagedWrappers
    {
        public static string GetSystemFontsFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        }

        /// <summary>The visible top-level windows, topmost first.</summary>
        public static List<IntPtr> EnumVisibleWindows()
        {
            List<IntPtr> windows = new List<IntPtr>();
            NativeMethods.EnumWindows((hwnd, lParam) =>
            {
                if (NativeMethods.IsWindowVisible(hwnd))
                {
                    windows.Add(hwnd);
                }
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        public static bool GetWindowRect(IntPtr windowHandle, ref Rect windowRect)
        {
            NativeMethods.RECT rect;
            if (!NativeMethods.GetWindowRect(windowHandle, out rect))
            {
                return false;
            }
            windowRect = new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            return true;
        }

        /// <summary>
        /// The deepest visible child of the window, at most maxDepth levels down, that holds the screen point;
        /// the window itself when no child does, and IntPtr.Zero when the window does not hold the point.
        /// </summary>
        public static IntPtr TryGetVisibleWindowFromScreenPoint(IntPtr windowHandle, Point screenPoint, int maxDepth)
        {
            Rect rect = Rect.Empty;
            if (!GetWindowRect(windowHandle, ref rect) || !rect.Contains(screenPoint))
            {
                return IntPtr.Zero;
            }
            IntPtr found = windowHandle;
            for (int depth = 0; depth < maxDepth; depth++)
            {
                NativeMethods.POINT clientPoint = new NativeMethods.POINT { X = (int)screenPoint.X, Y = (int)screenPoint.Y };
                NativeMethods.ScreenToClient(found, ref clientPoint);
                IntPtr child = NativeMethods.ChildWindowFromPointEx(found, clientPoint, NativeMethods.CWP_SKIPINVISIBLE | NativeMethods.CWP_SKIPTRANSPARENT);
                if (child == IntPtr.Zero || child == found)
                {
                    break;
                }
                found = child;
            }
            return found;
        }

        /// <summary>Copies what all the screens show into an image.</summary>
        public static bool GetDesktopImage(ref BitmapSource desktopImage)
        {
            Rect bounds = Utils.GetAllScreenBounds();
            IntPtr desktopWindow = NativeMethods.GetDesktopWindow();
            IntPtr desktopDC = NativeMethods.GetWindowDC(desktopWindow);
            IntPtr memoryDC = NativeMethods.CreateCompatibleDC(desktopDC);
            IntPtr bitmap = NativeMethods.CreateCompatibleBitmap(desktopDC, (int)bounds.Width, (int)bounds.Height);
            IntPtr previous = NativeMethods.SelectObject(memoryDC, bitmap);
            try
            {
                if (!NativeMethods.BitBlt(memoryDC, 0, 0, (int)bounds.Width, (int)bounds.Height, desktopDC, (int)bounds.Left, (int)bounds.Top, NativeMethods.SRCCOPY | NativeMethods.CAPTUREBLT))
                {
                    return false;
                }
                desktopImage = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                desktopImage.Freeze();
                return true;
            }
            finally
            {
                NativeMethods.SelectObject(memoryDC, previous);
                NativeMethods.DeleteObject(bitmap);
                NativeMethods.DeleteDC(memoryDC);
                NativeMethods.ReleaseDC(desktopWindow, desktopDC);
            }
        }
    }

    internal static class NativeMethods
    {
        internal const uint CWP_SKIPINVISIBLE = 0x0001;
        internal const uint CWP_SKIPTRANSPARENT = 0x0004;
        internal const int SRCCOPY = 0x00CC0020;
        internal const int CAPTUREBLT = 0x40000000;

        internal delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        internal static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

        [DllImport("user32.dll")]
        internal static extern bool ScreenToClient(IntPtr hwnd, ref POINT point);

        [DllImport("user32.dll")]
        internal static extern IntPtr ChildWindowFromPointEx(IntPtr hwndParent, POINT point, uint flags);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        [DllImport("gdi32.dll")]
        internal static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSource, int xSource, int ySource, int rop);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr obj);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteDC(IntPtr hdc);
    }
}
