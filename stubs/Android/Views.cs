// Stand-in for the Android host: views, widgets, a phone's screen and the graphics the app draws
// with.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        internal virtual IEnumerable<string> Texts => Enumerable.Empty<string>();

        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>
        /// Runs the action once the delay has passed, without holding up the caller.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            // Android runs a posted action on the view's UI thread; this stub runs it on a
            // thread-pool thread once the delay ends, so it can overlap whatever the caller does
            // next.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => action());
            return true;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        internal override IEnumerable<string> Texts => children.SelectMany(child => child.Texts);

        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// The layout parameters are ignored here, while Android applies them to the child it adds.
        /// </summary>
        public void AddView(View child, LayoutParams @params) => children.Add(child);

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(child => child.FindViewById(id)).FirstOrDefault(view => view != null);

        public class LayoutParams
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class WindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>
    /// A phone's screen of 1080 x 2340 pixels at 440 dpi, with a status bar of 66 and a navigation
    /// bar of 132 pixels.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// The size left to apps, without the system bars.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
            outMetrics.HeightPixels = 2340 - 66 - 132;
            outMetrics.DensityDpi = 440;
            outMetrics.Density = 2.75f;
        }

        public void GetRealSize(Point outSize)
        {
            outSize.X = 1080;
            outSize.Y = 2340;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        internal override IEnumerable<string> Texts => new[] { Text };
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : Android.Views.ViewGroup
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : Android.Views.View
    {
        public ProgressBar(Context context, object attrs, int defStyleAttr) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
    }

    public class Toast
    {
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        /// <summary>
        /// Prints a line to the console instead of showing anything on screen, and the duration
        /// given to MakeText is dropped.
        /// </summary>
        public void Show() => Console.WriteLine($"Toast: {text}");
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public int DensityDpi { get; set; }

        public float Density { get; set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => new Color();
    }

    public class Point : Java.Lang.Object
    {
        public int X;

        public int Y;
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float TextSize { get; set; }

        public bool FakeBoldText { get; set; }

        /// <summary>
        /// Each character takes half the text size in width; the box is the text size high, above
        /// the baseline.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            // Android measures the font's glyphs; here only the character count and the text size
            // matter, so "Hello" at size 20 gives a width of 5 * 20 / 2 = 50, whatever the letters
            // are.
            bounds.Right = (int)Math.Ceiling((end - start) * TextSize / 2);
            bounds.Top = -(int)Math.Ceiling(TextSize);
            bounds.Bottom = 0;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888 = 1,
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// No pixels are held, and a zero or negative size is accepted, where Android throws an
        /// IllegalArgumentException.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InDither { get; set; }

            public bool InPurgeable { get; set; }

            public bool InInputShareable { get; set; }
        }
    }

    /// <summary>
    /// Nothing is drawn: there is no screen to draw on.
    /// </summary>
    public class Canvas
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }
    }
}
