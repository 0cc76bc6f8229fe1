/*
 * Gathers the product's identity and this installation's live facts into an AboutInfo, shows them
 * in a modal About window bound to it, and copies them as text for support. Each AboutWindow
 * builds a fresh AboutInfo, so every value, including a SQL query and a registry read, is read
 * when the window opens. The same code supplies a styled dialogue used in place of the WPF message
 * box: every ExMessageBox call goes to ExDialog.Ask. Ask first offers the request to AutoAnswer,
 * then moves to the UI thread, picks an owner window, shows the dialogue modally and returns the
 * chosen button.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using CalmeVia.Global;
using CalmeVia.Licensing;
using Microsoft.Win32;
using EvvaTra.Domain;
using Newtonsoft.Json;
using PackIconKind = MaterialDesignThemes.Wpf.PackIconKind;

namespace CalmeVia.Common
{
    //================================================================
    // SETUP, ON SCREEN
    //
    // One window that holds the product, its developer and support
    // contacts, and the facts of this installation. The facts are read
    // at the moment the window opens, so they are true after the
    // cashier changes branch or terminal.
    //================================================================

    //----------------------------------------------------------------
    // One "Label: value" row in a details table.
    //----------------------------------------------------------------
    public class AboutLine
    {
        /// <summary>
        /// A null, empty or whitespace value is stored as "-", so every row shows something; e.g.
        /// no branch set gives "Branch: -" on screen and in the copied text.
        /// </summary>
        public AboutLine(string label, string value)
        {
            Label = label;
            Value = string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        public string Label { get; }
        public string Value { get; }
    }

    //----------------------------------------------------------------
    // What the About window says and copies: the product's own words
    // (its title, description, copyright and version) and the facts of
    // this installation.
    //----------------------------------------------------------------
    public class AboutInfo
    {
        public const string Developer = "Contoso Tills Company";
        public const string SupportPhone = "+000 555 0100";
        public const string SupportEmail = "support@vendor.example";

        /// <summary>
        /// Reads every fact once, here, so the window and the copied text agree. The helpers catch
        /// their own errors and return null, shown as "-", except the SQL Server line, which
        /// reports "not reachable" instead.
        /// </summary>
        public AboutInfo()
        {
            var assembly = typeof(AboutInfo).Assembly;
            ProductName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "CalmeVia";
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? "";
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

            // The loaded assembly file's version, with that file's last-write time standing as the
            // build date.
            Version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            BuildDate = File.GetLastWriteTime(assembly.Location);

            // This order is the order of the rows on screen and of the lines in ToText. Branch and
            // terminal read as name plus id, e.g. a branch named Main with id 3 gives "Main (#3)";
            // a business date still at the DateTime default shows "-".
            Installation = new List<AboutLine>
            {
                new AboutLine("Company", Settings.ThisCompany?.Name),
                new AboutLine("Branch", Settings.ThisBranch == null ? null : Settings.ThisBranch.Name + " (#" + Settings.ThisBranch.Id + ")"),
                new AboutLine("Terminal", Settings.ThisTerminal == null ? null : Settings.ThisTerminal.Name + " (#" + Settings.ThisTerminal.Id + ")"),
                new AboutLine("Licence", LicenceText()),
                new AboutLine("Business date", Settings.DOB == default(DateTime) ? null : Settings.DOB.ToString("dd-MMM-yyyy")),
                new AboutLine("Signed in", Settings.CurrentUserName),
                new AboutLine("Database", DescribeDatabase()),
                new AboutLine("SQL Server", SqlServerVersion()),
                new AboutLine("Computer", Environment.MachineName),
                new AboutLine("Windows", WindowsVersion()),
                new AboutLine(".NET", RuntimeInformation.FrameworkDescription),
                new AboutLine("Program folder", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')),
                new AboutLine("Log folder", Logger.LogDirectory),
            };

            // Versions of the loaded library assemblies, each taken from one type that the library
            // defines.
            Components = new List<AboutLine>
            {
                new AboutLine("Entity Framework", typeof(DbContext).Assembly.GetName().Version.ToString()),
                new AboutLine("Material Design in XAML", typeof(MaterialDesignThemes.Wpf.PackIcon).Assembly.GetName().Version.ToString()),
                new AboutLine("Newtonsoft.Json", typeof(JsonConvert).Assembly.GetName().Version.ToString()),
            };
        }

        public string ProductName { get; }
        public string Description { get; }
        public string Copyright { get; }
        public string Version { get; }
        public DateTime BuildDate { get; }

        /// <summary>
        /// Captions for the window; the build date here has no time of day, unlike the header line
        /// of ToText.
        /// </summary>
        public string VersionText => "Version " + Version + "  ·  built " + BuildDate.ToString("dd-MMM-yyyy");
        public string DeveloperText => "Developed by " + Developer + "  ·  Support " + SupportPhone + "  ·  " + SupportEmail;

        public List<AboutLine> Installation { get; }
        public List<AboutLine> Components { get; }

        //================================================================
        // THE CLIPBOARD TEXT
        //
        // The product, its version and build, the installation facts and
        // the component versions, one per line.
        //================================================================
        public string ToText()
        {
            var text = new StringBuilder();
            // The header carries the build time to the minute in sortable year-month-day form.
            text.AppendLine(ProductName + " " + Version + " (built " + BuildDate.ToString("yyyy-MM-dd HH:mm") + ")");
            foreach (var line in Installation)
                text.AppendLine(line.Label + ": " + line.Value);
            // All components share one line, e.g. entries "A" with "1.0" and "B" with "2.0" give
            // "Components: A 1.0, B 2.0".
            text.AppendLine("Components: " + string.Join(", ", Components.Select(c => c.Label + " " + c.Value)));
            return text.ToString();
        }

        /// <summary>
        /// Null when there is no licence or it has no headline, so the row shows "-". With a
        /// company name the row is the headline followed by company and branch in brackets; without
        /// one, just the headline.
        /// </summary>
        private static string LicenceText()
        {
            var licence = LicenceManager.Current;
            if (licence == null || licence.Headline == null) return null;
            return licence.CompanyName == null
                ? licence.Headline
                : licence.Headline + " (" + licence.CompanyName + ", " + licence.BranchName + ")";
        }

        private static string DescribeDatabase()
        {
            try
            {
                // Only the catalogue and server of the named connection string are shown, so any
                // credentials in it reach neither the screen nor the clipboard. A missing or empty
                // entry gives null; a malformed one makes the builder throw, which is logged and
                // also gives null.
                var raw = System.Configuration.ConfigurationManager.ConnectionStrings["SqlServerConStr"]?.ConnectionString;
                if (string.IsNullOrEmpty(raw)) return null;
                var database = new System.Data.SqlClient.SqlConnectionStringBuilder(raw);
                return database.InitialCatalog + " on " + database.DataSource;
            }
            catch (Exception ex) { Logger.Error(ex, "About: reading the connection string failed"); return null; }
        }

        private static string SqlServerVersion()
        {
            try
            {
                // Opens its own context for this single query and disposes it before returning.
                using (var entities = new DataContext())
                {
                    // Caps the query's run time at five seconds; the About window does not appear
                    // until this returns or fails.
                    entities.Database.CommandTimeout = 5;
                    // Version and edition joined by a space in one row; FirstOrDefault gives null
                    // if no row comes back, and any exception gives "not reachable" rather than
                    // "-".
                    return entities.Database.SqlQuery<string>(
                        "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(50)) + ' ' + CAST(SERVERPROPERTY('Edition') AS nvarchar(100))")
                        .FirstOrDefault();
                }
            }
            catch (Exception ex) { Logger.Error(ex, "About: SQL Server version query failed"); return "not reachable"; }
        }

        // The long registry names, because those are the ones the
        // customer recognises; a Windows 11 machine reports a Windows
        // 10 ProductName, which is corrected by build number.
        private static string WindowsVersion()
        {
            try
            {
                // A missing key leaves all three values null; they are read as strings, so a value
                // stored as another type also counts as missing.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    var product = key?.GetValue("ProductName") as string;
                    var display = key?.GetValue("DisplayVersion") as string;
                    var build = key?.GetValue("CurrentBuild") as string;
                    // E.g. ProductName "Windows 10 Pro" with build "22631" becomes "Windows 11
                    // Pro"; build "19045" is left alone, and a build that does not parse skips the
                    // change.
                    if (product != null && int.TryParse(build, out var b) && b >= 22000)
                        product = product.Replace("Windows 10", "Windows 11");
                    // Joined as, e.g., "Windows 11 Pro 23H2 (build 22631)"; any exception while
                    // reading falls back to the runtime's OS version string.
                    return (product + " " + display + " (build " + build + ")").Trim();
                }
            }
            catch { return Environment.OSVersion.VersionString; }
        }
    }

    //----------------------------------------------------------------
    // The window.
    //----------------------------------------------------------------
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// InitializeComponent first, then the facts; setting DataContext to Info lets the XAML
        /// bindings read its properties. Every new window reads the facts anew.
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
            Info = new AboutInfo();
            DataContext = Info;
        }

        public AboutInfo Info { get; }

        /// <summary>
        /// Shows the About window modally over owner. Any exception, including one thrown while
        /// gathering facts, is logged and reported in an error dialogue instead of reaching the
        /// caller.
        /// </summary>
        public static void Open(Window owner)
        {
            try { new AboutWindow { Owner = owner }.ShowDialog(); }
            catch (Exception ex) { Logger.Error(ex, "Opening About failed"); MyMessageBox.MyErrorMessage("Could not open About:\n" + ex.Message); }
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Clipboard.SetText can throw when another process holds the clipboard; either outcome
            // is reported in TxtCopied rather than in a dialogue.
            try { Clipboard.SetText(Info.ToText()); TxtCopied.Text = "Copied - paste it into your message to support."; }
            catch (Exception ex) { Logger.Error(ex, "Copying About details failed"); TxtCopied.Text = "Could not copy, please try again."; }
        }

        private void BtnLicence_Click(object sender, RoutedEventArgs e)
        {
            // Owned by this window. The licence row here was read when About opened and is not
            // refreshed after activation.
            ActivationWindow.Open(this);
        }

        private void BtnLogs_Click(object sender, RoutedEventArgs e)
        {
            // The folder path is quoted so a path with spaces reaches Explorer as one argument; a
            // failure is reported in TxtCopied.
            try { Process.Start("explorer.exe", "\"" + Logger.LogDirectory + "\""); }
            catch (Exception ex) { Logger.Error(ex, "Opening the log folder failed"); TxtCopied.Text = "Could not open the log folder."; }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }

    //================================================================
    // Every dialogue stops the eye at the icon first.
    //
    // A warning sign, an error sign, a question, or a plain
    // information mark. `AutoAnswer` is a test-automation seam.
    //================================================================
    public class ExDialogRequest
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public MessageBoxButton Buttons { get; set; }
        public MessageBoxImage Image { get; set; }
    }

    public partial class ExDialog : Window
    {
        /// <summary>
        /// Starts as the cancel result (set in the constructor), so closing the window without
        /// pressing a button reports the same answer as Escape.
        /// </summary>
        private MessageBoxResult _result;
        /// <summary>
        /// Escape's answer, and below it Enter's answer; both are set by AddButtons from the button
        /// layout.
        /// </summary>
        private MessageBoxResult _cancelResult;
        private MessageBoxResult _defaultResult;
        /// <summary>
        /// True for warning and error dialogues; in a Yes/No dialogue it colours YES as danger and
        /// makes NO the Enter answer.
        /// </summary>
        private bool _risky;

        // THE TEST'S VOICE (a seam for test automation).
        //
        // While this is registered it answers every dialogue in place of a person.
        public static Func<ExDialogRequest, MessageBoxResult?> AutoAnswer { get; set; }

        public MessageBoxResult DefaultResult => _defaultResult;

        public ExDialog(ExDialogRequest request)
        {
            // Base Window construction makes the first window the application's MainWindow when
            // none is set; the check below undoes that for a dialogue raised before the main
            // window exists.
            InitializeComponent();
            // A dialogue is never the application's main window.
            if (Application.Current != null && Application.Current.MainWindow == this)
                Application.Current.MainWindow = null;

            // A blank title falls back to "CalmeVia" and a null message to empty text.
            TxtTitle.Text = string.IsNullOrWhiteSpace(request.Title) ? "CalmeVia" : request.Title;
            TxtMessage.Text = request.Message ?? "";
            SetIcon(request.Image);
            // Must be set before AddButtons, which reads it for the Yes/No layout.
            _risky = request.Image == MessageBoxImage.Warning || request.Image == MessageBoxImage.Error;

            AddButtons(request.Buttons);
            // The cancel result is known only after AddButtons has run, hence this order.
            _result = _cancelResult;

            // The preview event reaches the window before the focused button sees the key, so
            // Enter gives the default answer whichever button has focus, and Escape the cancel
            // answer.
            PreviewKeyDown += Dialog_PreviewKeyDown;
        }

        public MessageBoxResult Result => _result;

        /// <summary>
        /// In MessageBoxImage, Asterisk shares its value with Information, Error with Hand and
        /// Stop, and Warning with Exclamation, so these cases cover them; only None and unlisted
        /// values reach default.
        /// </summary>
        void SetIcon(MessageBoxImage image)
        {
            PackIconKind kind;
            string brush;
            switch (image)
            {
                case MessageBoxImage.Error: kind = PackIconKind.CloseOctagon; brush = "CalmeVia.Brush.Danger"; break;
                case MessageBoxImage.Warning: kind = PackIconKind.AlertOutline; brush = "CalmeVia.Brush.Warning"; break;
                case MessageBoxImage.Question: kind = PackIconKind.HelpCircleOutline; brush = "CalmeVia.Brush.Brand"; break;
                case MessageBoxImage.Asterisk: kind = PackIconKind.InformationOutline; brush = "CalmeVia.Brush.Info"; break;
                default: kind = PackIconKind.InformationOutline; brush = "CalmeVia.Brush.Info"; break;
            }
            // A theme lacking the brush resource gets white. The title-bar icon uses the bar text
            // brush so it reads against the bar, falling back to the same fill.
            var fill = TryFindResource(brush) as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.White;
            TitleIcon.Kind = kind;
            BigIcon.Kind = kind;
            TitleIcon.Foreground = TryFindResource("CalmeVia.Brush.BarText") as System.Windows.Media.Brush ?? fill;
            BigIcon.Foreground = fill;
        }

        /// <summary>
        /// Buttons appear left to right in the order added. Enter and Escape answers: Yes/No gives
        /// Yes and No (No and No when risky); Yes/No/Cancel gives Yes and Cancel; OK/Cancel gives
        /// OK and Cancel; anything else, OK included, shows one OK button that both keys answer.
        /// </summary>
        void AddButtons(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.YesNo:
                    AddButton("YES", PackIconKind.CheckCircleOutline, MessageBoxResult.Yes, _risky ? Theme.Danger : Theme.Primary);
                    AddButton("NO", PackIconKind.CloseCircleOutline, MessageBoxResult.No, Theme.Neutral);
                    _defaultResult = _risky ? MessageBoxResult.No : MessageBoxResult.Yes;
                    _cancelResult = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    // Risk changes neither colours nor default here; only the Yes/No layout reads
                    // it.
                    AddButton("YES", PackIconKind.CheckCircleOutline, MessageBoxResult.Yes, Theme.Primary);
                    AddButton("NO", PackIconKind.CloseCircleOutline, MessageBoxResult.No, Theme.Neutral);
                    AddButton("CANCEL", PackIconKind.Undo, MessageBoxResult.Cancel, Theme.Neutral);
                    _defaultResult = MessageBoxResult.Yes;
                    _cancelResult = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton("OK", PackIconKind.CheckCircleOutline, MessageBoxResult.OK, Theme.Primary);
                    AddButton("CANCEL", PackIconKind.Undo, MessageBoxResult.Cancel, Theme.Neutral);
                    _defaultResult = MessageBoxResult.OK;
                    _cancelResult = MessageBoxResult.Cancel;
                    break;
                default:
                    AddButton("OK", PackIconKind.CheckCircleOutline, MessageBoxResult.OK, Theme.Primary);
                    _defaultResult = MessageBoxResult.OK;
                    _cancelResult = MessageBoxResult.OK;
                    break;
            }
        }

        /// <summary>
        /// Builds an icon-plus-caption button; the click handler captures result, so each button
        /// closes the dialogue with its own answer, and Tag carries the same value.
        /// </summary>
        void AddButton(string text, PackIconKind icon, MessageBoxResult result, System.Windows.Media.SolidColorBrush colour)
        {
            var content = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            content.Children.Add(new MaterialDesignThemes.Wpf.PackIcon
            {
                Kind = icon,
                Width = 20,
                Height = 20,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0)
            });
            content.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = text,
                FontSize = 17,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            });
            var button = new FlexButton.FlexButton
            {
                Content = content,
                ButtonColor = colour,
                MinWidth = 130,
                Height = 50,
                Margin = new Thickness(6, 0, 0, 0),
                Tag = result
            };
            button.Click += (s, e) => Answer(result);
            Buttons.Children.Add(button);
        }

        void Answer(MessageBoxResult result)
        {
            // Ask reads Result after ShowDialog returns, so the answer must be stored before
            // Close.
            _result = result;
            Close();
        }

        void Dialog_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter) { Answer(_defaultResult); e.Handled = true; }
            else if (e.Key == Key.Escape) { Answer(_cancelResult); e.Handled = true; }
        }

        void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left mouse button is no longer
            // down; that case is ignored, so a quick click on the title does nothing.
            try { DragMove(); }
            catch (InvalidOperationException) { }
        }

        // Asked on the UI thread. The owner is the window the question belongs to.
        public static MessageBoxResult Ask(ExDialogRequest request, Window owner = null)
        {
            // AutoAnswer is consulted before any thread or window work, so it answers calls from
            // any thread; a null from it means the real dialogue is shown.
            var prepared = AutoAnswer?.Invoke(request);
            if (prepared != null) return prepared.Value;

            var app = Application.Current;
            // Without a WPF application object the standard message box is shown instead.
            if (app == null) return MessageBox.Show(request.Message, request.Title, request.Buttons, request.Image);

            // From another thread, the whole call is rerun on the UI thread and its answer
            // returned; the calling thread blocks meanwhile.
            if (!app.Dispatcher.CheckAccess())
                return app.Dispatcher.Invoke(() => Ask(request, owner));

            // The dialogue is excluded from the searches below because constructing it has already
            // added it to the application's window list.
            var dialog = new ExDialog(request);
            // The window the user is looking at, else the last visible
            // one; with none, the dialogue stands on top of the screen.
            var parent = owner
                         ?? app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && !ReferenceEquals(w, dialog) && w.IsVisible)
                         ?? app.Windows.OfType<Window>().LastOrDefault(w => !ReferenceEquals(w, dialog) && w.IsVisible);
            // Topmost keeps an ownerless dialogue from opening behind other windows.
            if (parent != null) dialog.Owner = parent;
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.Topmost = true;
            }

            dialog.ShowDialog();
            return dialog.Result;
        }
    }

    /// <summary>
    /// Mirrors the common MessageBox.Show overloads, each routed through ExDialog.Ask so AutoAnswer
    /// and the styled dialogue apply to every one of them.
    /// </summary>
    public static class ExMessageBox
    {
        public static MessageBoxResult Show(string message)
        {
            return Show(message, "CalmeVia", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons)
        {
            // With no icon given, OK alone gets an information mark and any other button set a
            // question mark, e.g. YesNo shows Question.
            return Show(message, title, buttons,
                buttons == MessageBoxButton.OK ? MessageBoxImage.Information : MessageBoxImage.Question);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            return ExDialog.Ask(new ExDialogRequest { Message = message, Title = title, Buttons = buttons, Image = image });
        }

        // The WPF overload with a default result; the dialogue picks its
        // own default, so the given one is not used.
        public static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image,
                                            MessageBoxResult defaultResult)
        {
            return Show(message, title, buttons, image);
        }

        //================================================================
        // THE OWNER OVERLOAD
        //
        // Ask a dialogue attached to a window, so it appears over that
        // window instead of over whichever window is active.
        //================================================================
        public static MessageBoxResult Show(Window owner, string message, string title = "CalmeVia",
                                            MessageBoxButton buttons = MessageBoxButton.OK,
                                            MessageBoxImage image = MessageBoxImage.Information)
        {
            return ExDialog.Ask(new ExDialogRequest { Message = message, Title = title, Buttons = buttons, Image = image }, owner);
        }
    }
}
