/*
 * Converts a GDI+ bitmap to a WPF BitmapSource through a GDI bitmap handle, and frees that handle
 * afterwards.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace WebContent.Client
{
    internal static class BitmapExtensions
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap();
            var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, System.IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // GetHbitmap creates a GDI object that the caller must free, so it is deleted once WPF
            // has built its source from it.
            DeleteObject(hBitmap);
            return source;
        }
    }
}
