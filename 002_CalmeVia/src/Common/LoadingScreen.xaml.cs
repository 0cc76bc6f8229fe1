using System;
using System.Reflection;
using System.Windows;

namespace CalmeVia.Common
{
    /// <summary>
    /// Splash screen with a status line and a progress bar.
    /// The bar always fills left to right.
    /// </summary>
    public partial class LoadingScreen : Window
    {
        /// <summary>
        /// Must match the Width of the track Border in the XAML, or a full bar will not line up
        /// with its end.
        /// </summary>
        private const double TrackWidth = 500;

        public LoadingScreen()
        {
            InitializeComponent();

            TxtMajor.Text = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString();
            TxtAssemblyVersion.Text = "Version " + StaticLibrary.GetAssemblyFileVersion();
        }

        /// <summary>
        /// Updates the status line and the filled progress bar.
        /// </summary>
        public void SetStatus(string text, double percent)
        {
            // Clamps to 0..100 so the fill never exceeds the track or goes negative; for example
            // 130 shows 100% and a 500 wide fill.
            percent = Math.Max(0, Math.Min(100, percent));

            TxtStatus.Text = text;
            TxtPercent.Text = string.Format("{0:0}%", percent);
            ProgressFill.Width = TrackWidth * percent / 100;

            // Runs an empty callback at Render priority so the pending layout and paint happen
            // before the caller's blocking work continues on the UI thread.
            if (IsVisible)
                Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Render,
                    (Action)(() => { }));
        }
    }
}
