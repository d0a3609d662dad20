/*
 * Measures the device screen once, when the manager is constructed, and provides helpers for
 * rendering text into bitmaps and normalizing scale pairs. The constructor runs Initialize, which
 * reads display metrics from the current activity's default display, takes the pixel size, and
 * derives the width, height and diagonal in inches from the density dpi. IsBigScreen depends on
 * that diagonal. GetBitmapForText and AdjustSize do not read the measured state.
 */
using System;
using Android.Graphics;
using Android.Util;
using Xamarin.Essentials;

namespace AndroidNotification
{
    public class DisplayManager
    {
        #region Public member

        public const float DefaultSymbolScaleOnMap = 0.2857143f;

        #endregion Public member

        #region Internal properties

        const double PreferredDimensionInInch = 0.045;

        internal int MinAvailableHeightWithKeyboard { get; set; }
        internal int MaxAvailableHeightWithKeyboard { get; set; }

        internal int PhysicalScreenWidthPixel { get; set; }
        internal int PhysicalScreenHeightPixel { get; set; }
        internal int ScreenWidthPixel => PhysicalScreenWidthPixel;
        internal int ScreenHeightPixel => PhysicalScreenHeightPixel;
        internal double PhysicalScreenWidthInch { get; set; }
        internal double PhysicalScreenHeightInch { get; set; }
        internal double ScreenSizeInch { get; set; }

        internal double DensityDpi { get; set; }
        internal double Density { get; set; }

        internal long SystemLanguageId { get; set; }

        /// <summary>
        /// True when the diagonal exceeds 6 inches. For example, a 3 x 5.5 inch screen gives sqrt(9
        /// + 30.25), about 6.26, so it counts as big.
        /// </summary>
        internal bool IsBigScreen => ScreenSizeInch > 6;

        /// <summary>
        /// Starts from the metrics size, then replaces it with the real display size when the
        /// reflective call succeeds.
        /// </summary>
        private void GetDeviceSizeInPixels(out int widthPixels, out int heightPixels)
        {
            var windowManager = MainActivity.CurrentInstance.WindowManager;
            var display = windowManager.DefaultDisplay;
            var metrics = new DisplayMetrics();
            display.GetMetrics(metrics);

            widthPixels = metrics.WidthPixels;
            heightPixels = metrics.HeightPixels;

            // includes window decorations (statusbar bar/menu bar)
            try
            {
                var realSize = new Point();
                // Calls getRealSize through Java reflection. If that call throws, the empty catch
                // keeps the width and height already taken from GetMetrics.
                display.Class.GetMethod("getRealSize", new Java.Lang.Class[] { realSize.Class }).Invoke(display, realSize);
                widthPixels = realSize.X;
                heightPixels = realSize.Y;
            }
            catch { }
        }

        /// <summary>
        /// Draws text with scale as the paint text size, and can add an optional bitmap in the
        /// top-right corner. The caller receives the new bitmap.
        /// </summary>
        public Bitmap GetBitmapForText(string text,
            float scale, Color color, bool bold = false, int fixedWidth = -1, int fixedHeight = -1, float shiftX = 0, float shiftY = 0,
            Bitmap bitmapUpperRight = null)
        {
            using (var paint = new Paint())
            {
                paint.Color = color;
                paint.TextSize = scale;
                paint.FakeBoldText = bold;

                int w, h, y;

                // calc best w and h for sharp display
                if ((fixedWidth == -1) || (fixedHeight == -1))
                {
                    using (var bounds = new Rect())
                    {
                        paint.GetTextBounds(text, 0, text.Length, bounds);
                        w = (int)Math.Ceiling(bounds.Width() * 1.4 + shiftX) + (bitmapUpperRight != null ? bitmapUpperRight.Width : 0);
                        h = (int)Math.Ceiling(bounds.Height() * 1.4 + shiftY) + (bitmapUpperRight != null ? bitmapUpperRight.Height : 0);
                        y = (int)Math.Ceiling(bounds.Height() * 1.2 + shiftY) + (bitmapUpperRight != null ? bitmapUpperRight.Height : 0);
                    }
                }
                else
                {
                    // With fixed dimensions, the baseline sits at the bottom edge, so y equals h.
                    w = (int)Math.Ceiling(fixedWidth + shiftX);
                    h = (int)Math.Ceiling(fixedHeight + shiftY);
                    y = (int)Math.Ceiling(fixedHeight + shiftY);
                }

                var bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
                var options = new BitmapFactory.Options
                {
                    InDither = false,
                    InPurgeable = true,
                    InInputShareable = true,
                };

                Canvas canvas = new Canvas(bitmap);
                canvas.DrawColor(Color.Transparent);
                try
                {
                    // Text starts at shiftX, and y is its baseline. The corner bitmap is
                    // right-aligned against the computed width.
                    canvas.DrawText(text, shiftX, y, paint);
                    if (bitmapUpperRight != null)
                    {
                        canvas.DrawBitmap(bitmapUpperRight, w - bitmapUpperRight.Width, 0, paint);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return bitmap;
            }
        }

        /// <summary>
        /// Takes absolute values and returns them unchanged if both are at least 1. Otherwise it
        /// rescales the pair so the smaller value becomes 1 and the ratio is kept. For example, 0.5
        /// and 0.25 give k=2, which yields scaleX=2 and scaleY=1.
        /// </summary>
        public void AdjustSize(ref double scaleX, ref double scaleY)
        {
            scaleX = Math.Abs(scaleX);
            scaleY = Math.Abs(scaleY);

            if (scaleX >= 1 && scaleY >= 1)
                return;

            double k = 1;

            // If either value is zero, k stays 1 and both end up as 1.
            if (scaleX != 0 && scaleY != 0)
                k = scaleX / scaleY;

            if (k < 1)
            {
                scaleX = 1;
                scaleY = 1 / k;
            }
            else if (k > 1)
            {
                scaleY = 1;
                scaleX = 1 * k;
            }
            else
            {
                scaleY = scaleX = 1;
            }
        }

        #endregion Internal properties

        public DisplayManager()
        {
            Initialize();
        }

        private void Initialize()
        {
            DisplayMetrics displaymetrics = new DisplayMetrics();
            MainActivity.CurrentInstance.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);

            // get Physical screen resolutions
            GetDeviceSizeInPixels(out int w, out int h);
            PhysicalScreenWidthPixel = w;
            PhysicalScreenHeightPixel = h;

            // The dpi is truncated to an integer before it is stored, and it is the divisor for
            // the inch sizes below.
            DensityDpi = (int)displaymetrics.DensityDpi;

            Density = displaymetrics.Density;

            // Pixels divided by dpi gives inches. For example, 1080 px at 420 dpi is about 2.57
            // inches.
            PhysicalScreenWidthInch = PhysicalScreenWidthPixel / DensityDpi;
            PhysicalScreenHeightInch = PhysicalScreenHeightPixel / DensityDpi;

            ScreenSizeInch = Math.Sqrt(Math.Pow(PhysicalScreenWidthInch, 2) + Math.Pow(PhysicalScreenHeightInch, 2));
        }
    }
}
