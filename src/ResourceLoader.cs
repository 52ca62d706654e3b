/*
 * Loads two PNG images embedded as WPF pack resources on first use and caches each in two forms, a
 * WPF BitmapSource and a System.Drawing.Bitmap. Each Bitmap getter builds its value from the
 * matching BitmapSource getter by encoding it to PNG in memory and decoding it again.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace WebContent
{
    internal static class ResourceLoader
    {
        private static BitmapSource _companyLogo;
        private static BitmapSource _webContentIcon;
        private static System.Drawing.Bitmap _companyLogoBitmap;
        private static System.Drawing.Bitmap _webContentIconBitmap;

        public static BitmapSource CompanyLogoSource
        {
            get
            {
                if (_companyLogo == null)
                {
                    // OnLoad caching reads the whole image when the frame is created, so the frame
                    // does not depend on the resource stream afterwards.
                    _companyLogo = BitmapFrame.Create(new Uri("pack://application:,,,/WebContent;component/Resources/CompanyLogo.png"), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }

                return _companyLogo;
            }
        }

        public static System.Drawing.Bitmap CompanyLogo
        {
            get
            {
                if (_companyLogoBitmap == null)
                {
                    // Goes through the BitmapSource getter, so the image is loaded first if
                    // needed.
                    _companyLogoBitmap = BitmapSourceToBitmap(CompanyLogoSource);
                }

                return _companyLogoBitmap;
            }
        }

        public static BitmapSource WebContentIconSource
        {
            get
            {
                if (_webContentIcon == null)
                {
                    _webContentIcon = BitmapFrame.Create(new Uri("pack://application:,,,/WebContent;component/Resources/WebContentIcon.png"), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }

                return _webContentIcon;
            }
        }

        public static System.Drawing.Bitmap WebContentIcon
        {
            get
            {
                if (_webContentIconBitmap == null)
                {
                    _webContentIconBitmap = BitmapSourceToBitmap(WebContentIconSource);
                }

                return _webContentIconBitmap;
            }
        }

        private static System.Drawing.Bitmap BitmapSourceToBitmap(BitmapSource source)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                // Save leaves the stream at its end, so it is rewound before the Bitmap
                // constructor reads from it.
                stream.Position = 0;

                using (var image = new System.Drawing.Bitmap(stream))
                {
                    // A Bitmap made from a stream needs that stream kept open while the Bitmap is
                    // in use. Copying it into a new Bitmap lets both the stream and the temporary
                    // image be disposed here.
                    return new System.Drawing.Bitmap(image);
                }
            }
        }
    }
}
