/*
 * Licence dialog that reads state from LicenceManager, shows it as a coloured status box, and lets
 * the user either activate with a code or ask CalmeVia Cloud for a fresh licence. The constructor
 * and both action handlers finish by passing a LicenceStatus to Show, which rebuilds the box, the
 * detail text and the Check button from it. The two async handlers share the _busy flag, so only
 * one cloud call runs at a time. Open is the entry point and keeps any failure inside the dialog
 * code.
 */
using System;
using System.Windows;

using CalmeVia.Common;
using CalmeVia.Global;

namespace CalmeVia.Licensing
{
    /// <summary>
    /// 'Licence' window.
    ///
    /// Two jobs:
    ///   * ACTIVATION – paste the activation code and press Activate.
    ///   * LICENCE INFORMATION – the current licence status and the last
    ///     time this terminal checked CalmeVia Cloud for an updated licence.
    /// </summary>
    public partial class ActivationWindow : Window
    {
        /// <summary>
        /// Set while an activation or online check is being awaited; both click handlers return at
        /// once while it is true, so a second click cannot start an overlapping request.
        /// </summary>
        private bool _busy;

        // ------------------------------------------------------------------
        //  STARTUP
        // ------------------------------------------------------------------

        public ActivationWindow()
        {
            InitializeComponent();

            // The status is read after InitializeComponent, because Show writes to the named
            // controls that InitializeComponent creates.
            LicenceStatus st = LicenceManager.Refresh();
            // The text box value, not CloudUrl itself, is what BtnActivate_Click later passes to
            // ActivateAsync, so editing this box changes where activation is sent.
            TxtUrl.Text = LicenceManager.CloudUrl;   // default, overridable
            Show(st);
        }

        /// <summary>
        /// Opens the licence window modally over the POS.
        /// Exceptions never escape this method: a UI failure must not take
        /// the point-of-sale application down with it.
        /// </summary>
        public static void Open(Window owner)
        {
            try
            {
                var w = new ActivationWindow();
                // A null owner falls back to Global.Windows.shellWindow, so the dialog always has
                // an owner window.
                w.Owner = owner ?? Global.Windows.shellWindow;
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                // The failure is logged and shown to the user instead of being rethrown.
                Logger.Error(ex, "Opening the licence window failed");
                MyMessageBox.MyErrorMessage(
                    "Could not open the licence window:\n" + ex.Message, "");
            }
        }

        // ------------------------------------------------------------------
        //  RENDERING
        // ------------------------------------------------------------------

        private void Show(LicenceStatus s)
        {
            // A null headline or message is shown as empty text.
            TxtHeadline.Text = s.Headline ?? "";
            TxtMessage.Text = s.Message ?? "";

            // Colours come from the resource dictionaries (CalmeVia.Brush.*).
            string fgKey, bgKey;
            MaterialDesignThemes.Wpf.PackIconKind icon;

            // Danger and Warning each get their own brushes and icon; any other severity gets the
            // success styling.
            switch (s.Severity)
            {
                case LicenceSeverity.Danger:
                    fgKey = "CalmeVia.Brush.Danger";
                    bgKey = "CalmeVia.Brush.DangerSurface";
                    icon = MaterialDesignThemes.Wpf.PackIconKind.AlertOctagon;
                    break;

                case LicenceSeverity.Warning:
                    fgKey = "CalmeVia.Brush.Warning";
                    bgKey = "CalmeVia.Brush.WarningSurface";
                    icon = MaterialDesignThemes.Wpf.PackIconKind.AlertCircle;
                    break;

                default:
                    fgKey = "CalmeVia.Brush.Success";
                    bgKey = "CalmeVia.Brush.SuccessSurface";
                    icon = MaterialDesignThemes.Wpf.PackIconKind.CheckCircle;
                    break;
            }

            // FindResource throws if a key is missing from the resource dictionaries, so every
            // CalmeVia.Brush key used here must be defined.
            var fg = (System.Windows.Media.Brush)FindResource(fgKey);

            StatusBox.Background = (System.Windows.Media.Brush)FindResource(bgKey);
            StatusBox.BorderBrush = fg;
            TxtHeadline.Foreground = fg;
            StatusIcon.Kind = icon;
            StatusIcon.Foreground = fg;

            // ---- detail block -------------------------------------------
            string details = "Installation " + LicenceManager.InstallationId;

            // Check time and check error are appended only for an activated installation;
            // otherwise the detail text holds just the installation id.
            if (s.IsActivated)
            {
                // LastCheckUtc is converted to local time, then formatted as day, abbreviated
                // month, year and 24-hour time.
                details += !s.LastCheckUtc.HasValue
                    ? "  ·  not checked online yet"
                    : string.Format(
                        "  ·  last checked {0:dd MMM yyyy HH:mm}",
                        s.LastCheckUtc.Value.ToLocalTime());

                if (!string.IsNullOrEmpty(s.LastCheckError))
                    details += "\nLast check: " + s.LastCheckError;
            }

            TxtDetails.Text = details;

            // "Check now" only means something once an online check is
            // possible, i.e. there is a licence to refresh.
            BtnCheck.Visibility = s.IsActivated
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        // ------------------------------------------------------------------
        //  ACTIONS
        // ------------------------------------------------------------------

        private async void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The guard is set before the first await and cleared in finally, so even a throwing
            // ActivateAsync leaves both handlers usable again.
            if (_busy) return;
            _busy = true;

            TxtResult.Foreground = (System.Windows.Media.Brush)FindResource("CalmeVia.Brush.TextMuted");
            TxtResult.Text = "Activating...";

            try
            {
                // A null return means success; any other string is the message to show.
                string error = await LicenceManager.ActivateAsync(
                    TxtUrl.Text, TxtCode.Text);

                if (error == null)
                {
                    // The code box is cleared only on success, so a rejected code stays in the box
                    // and can be corrected.
                    TxtCode.Text = "";
                    TxtResult.Foreground = (System.Windows.Media.Brush)FindResource("CalmeVia.Brush.Success");
                    TxtResult.Text = "CalmeVia is activated.";
                }
                else
                {
                    TxtResult.Foreground = (System.Windows.Media.Brush)FindResource("CalmeVia.Brush.Danger");
                    TxtResult.Text = error;
                }

                // The status is re-rendered from LicenceManager.Current without calling Refresh,
                // whether activation succeeded or failed.
                Show(LicenceManager.Current);
            }
            finally
            {
                _busy = false;
            }
        }

        private async void BtnCheck_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            _busy = true;

            TxtResult.Foreground = (System.Windows.Media.Brush)FindResource("CalmeVia.Brush.TextMuted");
            TxtResult.Text = "Checking CalmeVia Cloud...";

            try
            {
                // Unlike activation, the status is re-read with Refresh after the check and
                // rendered even when the check returned an error.
                string error = await LicenceManager.CheckOnlineAsync();
                LicenceStatus s = LicenceManager.Refresh();

                TxtResult.Foreground = (System.Windows.Media.Brush)FindResource(
                    error == null ? "CalmeVia.Brush.Success" : "CalmeVia.Brush.Danger");
                // A null error shows the up-to-date message in the success colour; otherwise the
                // error text is shown in the danger colour.
                TxtResult.Text = error ?? "Licence is up to date.";

                Show(s);
            }
            finally
            {
                _busy = false;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
