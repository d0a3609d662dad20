/*
 * Checks DisplayManager's screen sizes and text bitmaps, and TaskManager's splash messages,
 * against the Android views that report a 1080 x 2340 screen at 440 dpi and measure text at half
 * its size per character. The expected numbers are worked from those fixed values. The splash
 * tests share the one app that Host starts and its root view, so they count its children before
 * acting.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using Xunit;

namespace AndroidNotification
{
    public class ScreenTests
    {
        /// <summary>
        /// Reading Host.App runs Host's static constructor first, so the app is started before any
        /// test uses it.
        /// </summary>
        private readonly MainActivity app = Host.App;

        [Fact]
        public void DisplayManagerTakesTheRealScreenSize()
        {
            var displayManager = new DisplayManager();

            // The real size, with the system bars, not the 1080 x 2142 left to apps.
            Assert.Equal(1080, displayManager.ScreenWidthPixel);
            Assert.Equal(2340, displayManager.ScreenHeightPixel);
            // 1080 / 440 is about 2.45 inches wide; with 2340 / 440, about 5.32 high, the diagonal
            // is about 5.86 inches, which the test expects not to count as a big screen.
            Assert.Equal(1080 / 440.0, displayManager.PhysicalScreenWidthInch, 6);
            Assert.Equal(Math.Sqrt(Math.Pow(1080 / 440.0, 2) + Math.Pow(2340 / 440.0, 2)), displayManager.ScreenSizeInch, 6);
            Assert.False(displayManager.IsBigScreen);
        }

        [Fact]
        public void TextBitmapsAreSizedFromTheTextOrFixed()
        {
            var displayManager = new DisplayManager();

            // "Hello" at size 20 measures 50 x 20.
            Bitmap measured = displayManager.GetBitmapForText("Hello", 20, Color.Transparent);
            // 70 x 28 is the measured 50 x 20 grown by 20 in width and 8 in height.
            Assert.Equal(70, measured.Width);
            Assert.Equal(28, measured.Height);

            Bitmap withImage = displayManager.GetBitmapForText("Hello", 20, Color.Transparent, bitmapUpperRight: Bitmap.CreateBitmap(10, 12, Bitmap.Config.Argb8888));
            // Each side grows by the 10 x 12 image: 70 + 10 = 80 and 28 + 12 = 40.
            Assert.Equal(80, withImage.Width);
            Assert.Equal(40, withImage.Height);

            Bitmap fixedSize = displayManager.GetBitmapForText("Hello", 20, Color.Transparent, fixedWidth: 100, fixedHeight: 40, shiftX: 2.5f, shiftY: 1);
            // The fixed 100 x 40 grows by the shifts, with 2.5 rounding up to 3: 100 + 3 = 103 and
            // 40 + 1 = 41.
            Assert.Equal(103, fixedSize.Width);
            Assert.Equal(41, fixedSize.Height);
        }

        /// <summary>
        /// The rows expect signs dropped, both factors multiplied so the smaller one reaches 1 (0.5
        /// and 0.25 times 4 give 2 and 1), a zero factor ending at 1, and factors already at least
        /// 1 kept.
        /// </summary>
        [Theory]
        [InlineData(0.5, 0.25, 2, 1)]
        [InlineData(-0.25, 0.5, 1, 2)]
        [InlineData(0, 0.5, 1, 1)]
        [InlineData(0.5, 0.5, 1, 1)]
        [InlineData(2, -3, 2, 3)]
        public void AdjustSizeMakesBothFactorsAtLeastOne(double scaleX, double scaleY, double expectedX, double expectedY)
        {
            new DisplayManager().AdjustSize(ref scaleX, ref scaleY);

            Assert.Equal(expectedX, scaleX);
            Assert.Equal(expectedY, scaleY);
        }

        [Fact]
        public void SplashMessageAddsAHiddenBarToTheRootViewOrTheLayout()
        {
            // Other tests leave their bars in the shared root view, so only the children added
            // after this count are checked.
            var rootView = (ViewGroup)app.RootView;
            int children = rootView.ChildCount;

            TaskManager.ShowSplashMessage(app, "Loading");
            // The second call names main_root, and the test expects its bar to land in the same
            // root view as the first.
            TaskManager.ShowSplashMessage(app, Resource.Id.main_root, "Loading");

            Assert.Equal(children + 2, rootView.ChildCount);
            // Without a delay, each bar is hidden as soon as it is added.
            Assert.Equal(ViewStates.Gone, rootView.GetChildAt(children).Visibility);
            Assert.Equal(ViewStates.Gone, rootView.GetChildAt(children + 1).Visibility);
        }

        [Fact]
        public void SplashMessageWithADelayReturnsAtOnceAndHidesTheBarsLater()
        {
            var rootView = (ViewGroup)app.RootView;
            int children = rootView.ChildCount;
            var watch = System.Diagnostics.Stopwatch.StartNew();

            TaskManager.ShowSplashMessage(app, "Loading", 1000);
            TaskManager.ShowSplashMessage(app, Resource.Id.main_root, "Loading", 1000);

            // The call must not block for the 1000 ms delay it is given.
            Assert.True(watch.ElapsedMilliseconds < 1000);
            Assert.Equal(ViewStates.Visible, rootView.GetChildAt(children).Visibility);
            Assert.Equal(ViewStates.Visible, rootView.GetChildAt(children + 1).Visibility);
            // The hiding runs later on another thread, so the test polls for up to 30 seconds
            // instead of checking once.
            Host.WaitFor(() => rootView.GetChildAt(children).Visibility == ViewStates.Gone && rootView.GetChildAt(children + 1).Visibility == ViewStates.Gone);
        }

        [Fact]
        public void SplashMessageFallsBackToAToast()
        {
            // With no activity, the message goes to a Toast, which prints "Toast: " and its text
            // to the console that Host.Capture collects.
            string output = Host.Capture(() => TaskManager.ShowSplashMessage((Activity)null, Resource.Id.main_root, "Loading"));

            Assert.Contains("Toast: Loading", output);
        }
    }
}
