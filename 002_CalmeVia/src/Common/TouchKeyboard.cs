using MaterialDesignThemes.Wpf;
using Public_Lib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace CalmeVia.Common
{
    /// <summary>
    /// An on-screen keyboard that appears whenever a text box is tapped.
    ///
    /// The application ships its own rather than relying on Windows' touch
    /// keyboard, and raises it whenever a text or password box is tapped, or
    /// focused while it is already open.
    ///
    /// It is one window, shared by the whole application, rebuilt only when the
    /// box it serves sits in a different window. It never appears inside a
    /// container marked with <see cref="TouchKeyboardMode.None"/>, or anywhere
    /// at all when it is switched off in Settings.
    /// </summary>
    public static class TouchKeyboard
    {
        /// <summary>
        /// The setting is stored under this section and key in the application's ini file; "0"
        /// means off, anything else means on.
        /// </summary>
        private const string IniSection = "VIEW";
        private const string IniKey = "TOUCHKEYBOARD";

        // Read once per run - a setting the layout reads on every field.
        private static bool? _enabled;

        /// <summary>Whether the on-screen keyboard is allowed to appear at all.</summary>
        public static bool Enabled
        {
            get
            {
                // The cached value lives until the process ends, so an edit made to the ini file
                // while the app runs is not seen until the next start.
                if (!_enabled.HasValue)
                {
                    try
                    {
                        // on by default - only an explicit "0" disables it
                        _enabled = new Class_Ini().Read(IniSection, IniKey, "1") != "0";
                    }
                    catch
                    {
                        // A read failure leaves the keyboard on, matching the default, so a broken
                        // settings file cannot strip a touch-only screen of its keyboard.
                        _enabled = true;
                    }
                }
                return _enabled.Value;
            }
            set
            {
                // The cache is updated before the write, so the new value holds for this run even
                // when saving it fails.
                _enabled = value;
                try
                {
                    new Class_Ini().Write(IniSection, IniKey, value ? "1" : "0");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Saving the touch keyboard setting");
                }
                // Switching it off also hides the keyboard if it is open, rather than leaving it
                // up until focus next moves.
                if (!value)
                    Hide();
            }
        }

        #region Attached property

        /// <summary>
        /// Auto lets the box's binding decide between Text and Numeric; None on any ancestor blocks
        /// the keyboard for everything inside it.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.RegisterAttached("Mode", typeof(TouchKeyboardMode), typeof(TouchKeyboard),
                new PropertyMetadata(TouchKeyboardMode.Auto));

        public static TouchKeyboardMode GetMode(DependencyObject d) { return (TouchKeyboardMode)d.GetValue(ModeProperty); }
        public static void SetMode(DependencyObject d, TouchKeyboardMode value) { d.SetValue(ModeProperty, value); }

        #endregion

        #region Wiring

        private static bool _registered;

        /// <summary>
        /// Raise the keyboard for every text box in the application.
        ///
        /// Registering on the control type rather than wiring each view means a
        /// screen added later needs nothing, and nobody downstream can forget.
        /// </summary>
        public static void Register()
        {
            // Class handlers are registered for the whole process and cannot be removed, so a
            // second call would make every tap raise the keyboard twice.
            if (_registered)
                return;
            _registered = true;

            // WPF asks Windows for its touch keyboard too, which would bring up a
            // second keyboard.
            AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.DisableImplicitTouchKeyboardInvocation", true);

            // Every handler is registered with handledEventsToo set to true, so a control that
            // marks the event handled still raises the keyboard.
            foreach (Type type in new[] { typeof(TextBox), typeof(PasswordBox) })
            {
                // Both mouse-up and touch-up are hooked; a touch may be promoted to mouse events
                // as well, and Show tolerates being called twice for the same box.
                EventManager.RegisterClassHandler(type, UIElement.PreviewMouseUpEvent,
                    new MouseButtonEventHandler((s, _) => Tapped(s)), true);
                EventManager.RegisterClassHandler(type, UIElement.TouchUpEvent,
                    new EventHandler<TouchEventArgs>((s, _) => Tapped(s)), true);

                // A box reached by the keyboard or by code rather than a tap.
                EventManager.RegisterClassHandler(type, UIElement.GotKeyboardFocusEvent,
                    new KeyboardFocusChangedEventHandler((s, _) => FocusMoved(s)), true);

                // Losing a box outright - switching screens, say, which moves
                // focus somewhere no box will reclaim. Without this the keyboard,
                // owned by the window rather than the screen, stays on afterwards.
                EventManager.RegisterClassHandler(type, UIElement.LostKeyboardFocusEvent,
                    new KeyboardFocusChangedEventHandler((_, _) => FocusLeft()), true);
            }
        }

        private static void Tapped(object sender)
        {
            // Enabled is checked before Eligible, so a disabled keyboard costs no walk up the
            // visual tree.
            if (sender is not Control box || !Enabled || !Eligible(box))
                return;

            // The tap is being handled when this fires - WPF is still moving
            // focus to the box it found - so the check waits until it has.
            box.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // A tap that ended up focusing some other element raises nothing.
                if (box.IsKeyboardFocusWithin)
                    Show(box);
            }));
        }

        private static void FocusMoved(object sender)
        {
            // Keep an open keyboard open, but remember the new box so the keys
            // type into it.
            if (_window is not null && _window.IsVisible && sender is Control box && Eligible(box))
                Show(box);
        }

        /// <summary>Hide once focus has left every box, so it does not linger over the next screen.</summary>
        private static void FocusLeft()
        {
            // With no keyboard showing there is nothing to hide, so no dispatcher work is queued
            // on every focus change.
            if (_window is null || !_window.IsVisible)
                return;

            // Focus passes through nothing while it is changing - checking
            // synchronously would close the keyboard mid-switch.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // A null focused element is treated as transient, so the keyboard stays put rather
                // than flickering shut.
                if (Keyboard.FocusedElement is null)
                    return; // focus is nowhere - leave the keyboard as it is

                // Losing one box for another stays open: Show moves the caret
                // target, so this is the keyboard's whole job during entry.
                if (!Eligible(Keyboard.FocusedElement as Control))
                    Hide();
            }));
        }

        #endregion

        #region Eligibility

        /// <summary>
        /// A numeric field - bound to an int, a decimal, and so on - wants a
        /// numeric pad.
        ///
        /// Asked of the box's own binding rather than named per field, so a quantity
        /// box built tomorrow gets the pad without anyone having to remember to mark
        /// it.
        /// </summary>
        public static bool IsNumberField(Control box)
        {
            // Only a TextBox binding is inspected; a PasswordBox always gets the letter keyboard.
            if (box is not TextBox tb)
                return false; // a password takes letters even when digits
            // The resolved source is the object the bound property is on.
            BindingExpression b = tb.GetBindingExpression(TextBox.TextProperty);
            object source = b?.ResolvedSource;
            string path = b?.ResolvedSourcePropertyName;
            // An unbound box, or one whose binding has not resolved yet, counts as text.
            if (source is null || string.IsNullOrEmpty(path))
                return false;

            // PropertyType, not GetValue: the value can be null, and the type is
            // what the answer depends on anyway.
            System.Reflection.PropertyInfo property = source.GetType().GetProperty(path);
            Type type = property?.PropertyType;
            if (type is null)
                return false;

            // Unwrapping Nullable means an int? field gets the pad as well, for example
            // Nullable<decimal> gives decimal.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
                || type == typeof(decimal) || type == typeof(double) || type == typeof(float);
        }

        private static bool Eligible(Control box)
        {
            // Null comes from FocusLeft when focus is on a non-Control.
            if (box is null || !box.IsEnabled || !box.IsVisible)
                return false;
            if (box is TextBox { IsReadOnly: true })
                return false;                         // a busy indicator, a display - not an input
            if (box is not TextBox and not PasswordBox)
                return false;

            // Walk up - a box inherits its screen's setting.
            for (DependencyObject d = box; d is not null;
                 d = System.Windows.Media.VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d))
            {
                // None anywhere up the chain wins, even if a closer ancestor sets Text or Numeric.
                if (GetMode(d) == TouchKeyboardMode.None)
                    return false;

                // Nothing inside the keyboard itself raises the keyboard.
                if (d is TouchKeyboardWindow)
                    return false;
            }
            return true;
        }

        private static TouchKeyboardMode ModeFor(Control box)
        {
            // The nearest explicit Text or Numeric wins, so a child can override its container;
            // None never gets this far because Eligible has already rejected it.
            for (DependencyObject d = box; d is not null;
                 d = System.Windows.Media.VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d))
            {
                TouchKeyboardMode m = GetMode(d);
                if (m != TouchKeyboardMode.Auto)
                    return m;
            }
            // A box bound to a number is for a number - a quantity, say -
            // and a pad with no letters is the right keyboard for it.
            return IsNumberField(box) ? TouchKeyboardMode.Numeric : TouchKeyboardMode.Text;
        }

        #endregion

        #region The shared keyboard

        private static TouchKeyboardWindow _window;

        /// <summary>The element the keys type into - the box that opened it.</summary>
        internal static Control Target { get; private set; }

        public static bool IsOpen => _window is not null && _window.IsVisible;

        public static void Show(Control box)
        {
            // A box not yet in a window has no owner to position against, so nothing is shown.
            Window owner = Window.GetWindow(box);

            if (owner is null)
                return;

            Target = box;

            // A new owner means a new keyboard window, since WPF does not let Owner move a shown
            // window cleanly; the old one is closed first.
            if (_window is null || _window.Owner != owner)
            {
                // Owned by the same window: always above it, closed with it,
                // and never a second entry in the taskbar.
                _window?.Close();
                _window = new TouchKeyboardWindow { Owner = owner };
                _window.Closed += (s, _) =>
                {
                    // Close on the old window fires its Closed event after _window already points
                    // to the new one; this guard stops that late event from clearing the new
                    // keyboard.
                    if (ReferenceEquals(_window, s))
                        _window = null;
                };
            }

            // Chosen once the target is known - a number pad under a text box
            // wastes all but one of its characters.
            _window.SetLayout(ModeFor(box) == TouchKeyboardMode.Numeric);

            if (!_window.IsVisible)
                _window.Show();

            // Placed after Show, because PlaceFor measures the window with UpdateLayout.
            _window.PlaceFor(box);
        }

        public static void Hide()
        {
            if (_window is not null && _window.IsVisible)
                _window.Hide();
        }

        #endregion

        #region Typing

        // Reached only through the buttons on the keyboard window.

        internal static void Type(string text)
        {
            if (Target is TextBox tb)
            {
                if (tb.IsReadOnly)
                    return;                          // a busy indicator - nothing should change it
                // The selection will be replaced, so it does not count. For example, with
                // MaxLength 5, Text "1234" and one character selected, typing "56" gives 4-1+2=5,
                // which is allowed.
                if (tb.MaxLength > 0 && tb.Text.Length - tb.SelectionLength + text.Length > tb.MaxLength)
                    return;                          // WPF's MaxLength does not govern programmatic text

                int at = tb.SelectionStart;
                // Setting SelectedText replaces the selection, or inserts at the caret when
                // nothing is selected; the caret is then moved past what was inserted.
                tb.SelectedText = text;
                tb.SelectionLength = 0;
                tb.CaretIndex = at + text.Length;
            }
            else if (Target is PasswordBox pb)
            {
                // A PasswordBox exposes no caret, so text is always added at the end.
                pb.Password += text;
            }
        }

        internal static void Backspace()
        {
            if (Target is TextBox tb)
            {
                if (tb.IsReadOnly)
                    return;
                // A selection is deleted as a whole, the same as Backspace on a hardware keyboard.
                if (tb.SelectionLength > 0)
                {
                    tb.SelectedText = "";
                    return;
                }
                int at = tb.CaretIndex;
                if (at == 0)
                    return;
                // Setting Text resets the caret, so the old index is saved first and restored one
                // to the left.
                tb.Text = tb.Text.Remove(at - 1, 1);
                tb.CaretIndex = at - 1;
            }
            else if (Target is PasswordBox pb && pb.Password.Length > 0)
            {
                pb.Password = pb.Password.Substring(0, pb.Password.Length - 1);
            }
        }

        /// <summary>Empty the field.</summary>
        internal static void Clear()
        {
            if (Target is TextBox tb) { if (!tb.IsReadOnly) tb.Clear(); }
            else if (Target is PasswordBox pb) pb.Clear();
        }

        internal static void MoveCaret(int by)
        {
            if (Target is not TextBox tb) return;
            tb.SelectionLength = 0;
            // The caret is clamped to 0 through Text.Length, so repeated arrow presses at either
            // end do nothing.
            tb.CaretIndex = Math.Max(0, Math.Min(tb.Text.Length, tb.CaretIndex + by));
        }

        /// <summary>
        /// Enter in a multi-line box is a new line; elsewhere it does what Enter
        /// does on a hardware keyboard - move on, usually to the OK button.
        /// </summary>
        internal static void Enter()
        {
            // A multi-line box gets a new line and never a KeyDown, so a dialog's default button
            // does not fire from inside it.
            if (Target is TextBox { AcceptsReturn: true })
            {
                Type(Environment.NewLine);
                return;
            }

            if (Target is null)
                return; // the box has gone - there is nothing left to press Enter in

            // Offered to the box first - a PreviewKeyDown handler already has its
            // answer and must not be asked a second time.
            PresentationSource source = PresentationSource.FromVisual(Target);
            if (source is not null)
            {
                // Synthetic Return events go through the same routes as real keys, so a dialog's
                // Enter handler reacts to the on-screen key.
                var preview = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, Key.Return)
                    { RoutedEvent = Keyboard.PreviewKeyDownEvent };
                Target.RaiseEvent(preview);
                if (preview.Handled)
                    return;

                var keyed = new KeyEventArgs(Keyboard.PrimaryDevice, source, 0, Key.Return)
                    { RoutedEvent = Keyboard.KeyDownEvent };
                Target.RaiseEvent(keyed);
                if (keyed.Handled)
                    return;
            }

            // Used only when nobody handled Enter, so it acts like Tab.
            Target.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            // Once focus has moved past the last box, the keyboard has no more use.
            if (Keyboard.FocusedElement is not TextBox and not PasswordBox)
                Hide();
        }

        #endregion
    }

    /// <summary>
    /// The keyboard's own window - one per owner - shared by every box in
    /// that owner.
    ///
    /// It never takes keyboard focus: taking it would leave the field the
    /// operator was typing into with no caret.
    /// </summary>
    internal class TouchKeyboardWindow : Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WM_MOUSEACTIVATE = 0x0021;
        /// <summary>
        /// Answering WM_MOUSEACTIVATE with MA_NOACTIVATE keeps a click on a key from activating
        /// this window and taking focus away from the field.
        /// </summary>
        private static readonly System.Windows.Interop.HwndSourceHook RefuseToActivate =
            (IntPtr _, int msg, IntPtr _, IntPtr _, ref bool handled) =>
            {
                if (msg != WM_MOUSEACTIVATE)
                    return IntPtr.Zero;
                handled = true;
                return new IntPtr(3); // MA_NOACTIVATE
            };

        private static readonly string[][] English =
        {
            new[] { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p" },
            new[] { "a", "s", "d", "f", "g", "h", "j", "k", "l", "@" },
            new[] { "z", "x", "c", "v", "b", "n", "m", ",", ".", "-" },
        };

        /// <summary>The Arabic layout, in the order of a standard Arabic keyboard, so
        /// the keys sit under the same fingers as on a hardware one.</summary>
        private static readonly string[][] Arabic =
        {
            new[] { "ض", "ص", "ث", "ق", "ف", "غ", "ع", "ه", "خ", "ح", "ج", "د" },
            new[] { "ش", "س", "ي", "ب", "ل", "ا", "ت", "ن", "م", "ك", "ط" },
            new[] { "ئ", "ء", "ؤ", "ر", "لا", "ى", "ة", "و", "ز", "ظ", "ذ" },
        };

        private enum Page { Letters, Symbols }

        /// <summary>
        /// Static, so the chosen language carries over when the window is rebuilt for another
        /// owner.
        /// </summary>
        private static bool _arabic;

        private Page _page = Page.Letters;
        private bool _shift;
        /// <summary>
        /// Caps is per window and is not reset by SetLayout, so it survives moving between fields.
        /// </summary>
        private bool _caps;
        private bool _numeric;

        private static readonly string[][] Symbols =
        {
            new[] { "!", "@", "#", "$", "%", "&", "*", "(", ")", "_" },
            new[] { "-", "+", "=", "/", "\\", ":", ";", "\"", "'", "," },
            new[] { ".", "?", "<", ">", "[", "]", "{", "}", "~", "|" },
        };

        private static readonly string Digits = "1234567890";

        private readonly Grid _keys = new Grid();

        public TouchKeyboardWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            // ShowActivated false covers the first Show; WS_EX_NOACTIVATE and the hook cover later
            // clicks.
            ShowActivated = false;
            Focusable = false;
            Title = "Keyboard";
            Background = Theme.Panel;
            BorderBrush = Theme.Border;
            BorderThickness = new Thickness(1);
            // A key panel, not prose - the keys are laid out the same way
            // whatever the interface language is, so the keyboard does not follow
            // the field it is typing into.
            FlowDirection = FlowDirection.LeftToRight;

            Content = new Border { Padding = new Thickness(6), Child = _keys };

            SourceInitialized += (_, _) =>
            {
                // A keyboard window is never activated. Done once the HWND exists.
                IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                int style = GetWindowLong(handle, GWL_EXSTYLE);
                SetWindowLong(handle, GWL_EXSTYLE, style | WS_EX_NOACTIVATE);

                // WS_EX_NOACTIVATE refuses focus, but a left-button press still
                // activates the window the press hits. The activation is
                // what costs the field the keyboard targets its keys at.
                System.Windows.Interop.HwndSource.FromHwnd(handle)
                    ?.AddHook(RefuseToActivate);
            };
        }

        public void SetLayout(bool numeric)
        {
            _numeric = numeric;
            // Every layout change starts on letters with shift released; caps and language are
            // kept.
            _page = Page.Letters;
            _shift = false;
            Build();
            if (IsVisible && TouchKeyboard.Target is not null)
                PlaceFor(TouchKeyboard.Target);
        }

        /// <summary>Put it where it does not cover the thing being typed into.</summary>
        public void PlaceFor(Control box)
        {
            Window owner = Owner;
            if (owner is null)
                return;

            // UpdateLayout runs before the sizes below are read, so they are current.
            UpdateLayout();

            // At DPI > 100% the window is sized in device pixels while Left/Top
            // are DIPs, so work in DIPs against the owner and its work area.
            double ownerLeft = owner.WindowState == WindowState.Maximized ? SystemParameters.WorkArea.Left : owner.Left;
            double ownerTop = owner.WindowState == WindowState.Maximized ? SystemParameters.WorkArea.Top : owner.Top;
            double ownerWidth = owner.ActualWidth > 0 ? owner.ActualWidth : SystemParameters.WorkArea.Width;
            double ownerHeight = owner.ActualHeight > 0 ? owner.ActualHeight : SystemParameters.WorkArea.Height;

            // The full keyboard is the owner's width less 20, up to 1180; its height is 216 + 130
            // = 346. The pad is fixed at 420 x 330.
            Width = _numeric ? 420 : Math.Min(1180, ownerWidth - 20);
            Height = _numeric ? 330 : 216 + 130;

            Left = ownerLeft + (ownerWidth - Width) / 2;

            // Docked position: 8 below the bottom edge's inset. For example, a window at top 0 and
            // 768 high with the full keyboard gives 768-346-8 = 414.
            double below = ownerTop + ownerHeight - Height - 8;
            // The keyboard never goes above 48 from the owner's top.
            double floor = ownerTop + 48;

            // Box bounds in DIPs: docked at the bottom first; at the top only
            // when the box itself is down there and there is room above it.
            double boxBottom = double.MaxValue;
            double boxTop = 0;
            try
            {
                PresentationSource source = PresentationSource.FromVisual(box);
                if (source?.CompositionTarget is not null)
                {
                    Point tl = source.CompositionTarget.TransformFromDevice.Transform(box.PointToScreen(new Point(0, 0)));
                    Point br = source.CompositionTarget.TransformFromDevice.Transform(
                        box.PointToScreen(new Point(box.ActualWidth, box.ActualHeight)));
                    boxTop = tl.Y;
                    boxBottom = br.Y;
                }
            }
            catch (InvalidOperationException)
            {
                // detached mid-layout - keep the default placement
            }

            // If the box overlaps the docked spot, the keyboard goes to floor when there is room
            // above the box, or otherwise just under the box, never above floor.
            Top = boxBottom + 8 > below
                ? boxTop - 8 > floor + Height ? floor : Math.Max(floor, boxBottom + 8)
                : below;

            // And at the top when it would run past the owner's bottom edge.
            if (Top + Height > ownerTop + ownerHeight && boxBottom + 8 > below)
                Top = floor;
        }

        private void Build()
        {
            // Rows are rebuilt from scratch; LayOutRows later adds the columns for the full
            // keyboard.
            _keys.Children.Clear();
            _keys.RowDefinitions.Clear();
            if (_numeric)
                BuildNumberPad();
            else
                BuildFull();
        }

        /// <summary>
        /// A numeric pad - digits, the decimal point and the minus sign,
        /// with backspace, clear and Enter in the right-hand column.
        /// </summary>
        private void BuildNumberPad()
        {
            string[][] rows =
            {
                new[] { "7", "8", "9" },
                new[] { "4", "5", "6" },
                new[] { "1", "2", "3" },
                new[] { ".", "0", "-" },
            };
            var pad = new Grid();
            for (int c = 0; c < 4; c++)
                pad.ColumnDefinitions.Add(new ColumnDefinition());

            // Five rows: four rows of digits and one row of controls.
            for (int r = 0; r < 5; r++)
                pad.RowDefinitions.Add(new RowDefinition());

            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    string ch = rows[r][c];
                    // ch is declared inside the loop, so each key's lambda captures its own
                    // character.
                    Place(pad, Key(ch, () => TouchKeyboard.Type(ch)), r, c);
                }
            }

            // The right-hand column: backspace, clear, then Enter over two rows.
            Place(pad, IconKey(PackIconKind.BackspaceOutline, TouchKeyboard.Backspace, Theme.Warning), 0, 3);
            Place(pad, Key("C", TouchKeyboard.Clear, Theme.Neutral), 1, 3);
            // Enter takes rows 2 and 3 of the right-hand column.
            Place(pad, IconKey(PackIconKind.KeyboardReturn, TouchKeyboard.Enter, Theme.Primary), 2, 3, rowSpan: 2);

            // The bottom row carries the way to the full keyboard, the
            // caret keys a wrong digit needs so deleting it is not a whole-field
            // wipe, and the close key.
            Place(pad, Key("ABC", () => SetLayout(false), Theme.Neutral), 4, 0);
            Place(pad, IconKey(PackIconKind.ChevronLeft, () => TouchKeyboard.MoveCaret(-1), Theme.Neutral), 4, 1);
            Place(pad, IconKey(PackIconKind.ChevronRight, () => TouchKeyboard.MoveCaret(1), Theme.Neutral), 4, 2);
            Place(pad, IconKey(PackIconKind.KeyboardClose, TouchKeyboard.Hide, Theme.Neutral), 4, 3);

            _keys.Children.Add(pad);
        }

        private void BuildFull()
        {
            var stack = new StackPanel();

            var numbers = Row();
            foreach (char ch in Digits)
            {
                string text = ch.ToString();
                // Digits go through TypeChar, so they also release a one-shot shift.
                numbers.Children.Add(Key(text, () => TypeChar(text)));
            }
            numbers.Children.Add(Wide(IconKey(PackIconKind.BackspaceOutline, TouchKeyboard.Backspace, Theme.Warning), width: 1.6));
            stack.Children.Add(numbers);

            string[][] rows = _page == Page.Symbols ? Symbols : _arabic ? Arabic : English;
            for (int i = 0; i < rows.Length; i++)
            {
                var row = Row();
                // Shift and Caps only appear on English letters, because Shifted does nothing for
                // Arabic or symbols.
                if (i == 2 && _page == Page.Letters && !_arabic)
                    row.Children.Add(Wide(IconKey(_caps ? PackIconKind.ArrowUpBold : PackIconKind.ArrowUpBoldOutline,
                        ToggleShift, _shift || _caps ? Theme.Accent : Theme.Neutral), width: 1.4));
                if (i == 1 && _page == Page.Letters && !_arabic)
                    row.Children.Add(Wide(Key("Caps", ToggleCaps, _caps ? Theme.Accent : Theme.Neutral), width: 1.2));

                foreach (string letter in rows[i])
                {
                    string ch = letter;
                    // The label is taken from the same Shifted rule as the typed character, so
                    // what a key shows is what it types.
                    string shown = Shifted(ch);
                    row.Children.Add(Key(shown, () => TypeChar(ch)));
                }
                if (i == 1)
                    row.Children.Add(Wide(IconKey(PackIconKind.KeyboardReturn, TouchKeyboard.Enter, Theme.Primary), width: 1.6)); // ↵
                stack.Children.Add(row);
            }

            var bottom = Row();
            bottom.Children.Add(Wide(Key(_page == Page.Symbols ? "ABC" : "#+=", TogglePage, Theme.Neutral), width: 1.3));
            bottom.Children.Add(Wide(Key(_arabic ? "EN" : "عربي", ToggleLanguage, Theme.Neutral), width: 1.3));
            bottom.Children.Add(Wide(Key("123", () => SetLayout(true), Theme.Neutral), width: 1.2));
            bottom.Children.Add(Wide(Key(_arabic ? "مسافة" : "Space", () => TouchKeyboard.Type(" "), Theme.Neutral), width: 5));
            bottom.Children.Add(Wide(IconKey(PackIconKind.ChevronLeft, () => TouchKeyboard.MoveCaret(-1), Theme.Neutral), width: 1));
            bottom.Children.Add(Wide(IconKey(PackIconKind.ChevronRight, () => TouchKeyboard.MoveCaret(1), Theme.Neutral), width: 1));
            bottom.Children.Add(Wide(Key("Clear", TouchKeyboard.Clear, Theme.Neutral), width: 1.3));
            bottom.Children.Add(Wide(IconKey(PackIconKind.KeyboardClose, TouchKeyboard.Hide, Theme.Neutral), width: 1.3));
            stack.Children.Add(bottom);

            _keys.Children.Add(stack);
        }

        /// <summary>
        /// Shift XOR caps: shift while caps is on gives lower case, like a hardware keyboard.
        /// </summary>
        private string Shifted(string ch) => _page == Page.Letters && !_arabic && (_shift ^ _caps) ? ch.ToUpperInvariant() : ch;

        // The key types what it shows; a one-shot shift is released after one letter.
        private void TypeChar(string ch)
        {
            TouchKeyboard.Type(Shifted(ch));
            // Build runs only when shift was on, so ordinary typing does not rebuild the keys.
            if (_shift)
            {
                _shift = false;
                Build();
            }
        }

        private void ToggleShift()
        {
            _shift = !_shift;
            Build();
        }

        private void ToggleCaps()
        {
            _caps = !_caps;
            _shift = false;
            Build();
        }

        private void TogglePage()
        {
            _page = _page == Page.Symbols ? Page.Letters : Page.Symbols;
            Build();
        }

        private void ToggleLanguage()
        {
            _arabic = !_arabic;
            _page = Page.Letters;     // arabic has no case and no symbols tray
            _shift = false;
            Build();
        }

        private static Grid Row() => new Grid { Height = 60, Margin = new Thickness(0, 0, 0, 4) };

        private static FrameworkElement Wide(FrameworkElement key, double width)
        {
            // Tag carries the star weight that LayOutRows reads; a key with no Tag gets weight 1.
            key.Tag = width;
            return key;
        }

        private FlexButton.FlexButton Key(string text, Action action, System.Windows.Media.Brush colour = null)
        {
            var key = new FlexButton.FlexButton
            {
                Content = new TextBlock
                {
                    Text = text,
                    FontSize = text.Length > 2 ? 17 : 22,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                },
                ButtonColor = (colour ?? Theme.Item) as SolidColorBrush,
                Margin = new Thickness(2),
                Focusable = false,
                IsTabStop = false,
            };
            Hook(key, action);
            return key;
        }

        private FlexButton.FlexButton IconKey(PackIconKind icon, Action action, System.Windows.Media.Brush colour)
        {
            var key = new FlexButton.FlexButton
            {
                Content = new PackIcon { Kind = icon, Width = 26, Height = 26 },
                ButtonColor = colour as SolidColorBrush,
                Margin = new Thickness(2),
                Focusable = false,
                IsTabStop = false,
            };
            Hook(key, action);
            return key;
        }

        /// <summary>A key never stays pressed - it is unchecked before its action runs.</summary>
        private static void Hook(FlexButton.FlexButton key, Action action)
        {
            key.Click += (_, _) =>
            {
                // FlexButton appears to be a toggle; clearing IsChecked keeps a key from looking
                // stuck down.
                key.IsChecked = false;
                action();
            };
        }

        private static void Place(Grid grid, UIElement key, int row, int column, int rowSpan = 1)
        {
            Grid.SetRow(key, row);
            Grid.SetColumn(key, column);
            Grid.SetRowSpan(key, rowSpan);
            grid.Children.Add(key);
        }

        // Each row of the full keyboard gets one star column per key, weighted
        // by the key's Tag, before the window is measured.
        protected override Size MeasureOverride(Size availableSize)
        {
            LayOutRows();
            return base.MeasureOverride(availableSize);
        }

        private void LayOutRows()
        {
            // The number pad is a Grid with its own columns, so only the StackPanel layout gets
            // here.
            if (_keys.Children.Count != 1 || _keys.Children[0] is not StackPanel keys)
                return;

            foreach (Grid row in keys.Children.OfType<Grid>())
            {
                // A row that already has a column per key is done.
                if (row.ColumnDefinitions.Count == row.Children.Count)
                    continue;

                row.ColumnDefinitions.Clear();
                int c = 0;
                foreach (FrameworkElement el in row.Children.OfType<FrameworkElement>())
                {
                    double width = el.Tag is double w ? w : 1;
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
                    Grid.SetColumn(el, c++);
                }
            }
        }
    }
}
