/*
 * Backs the theme picker in setup: the page builds a view model that wraps every theme from
 * ThemeManager in a card of frozen preview brushes, and marks which card is running and which one
 * is saved for the next start. Applying a card writes its id through ThemeManager.SaveThemeId,
 * refreshes those marks and the status line, and, when the saved theme differs from the running
 * one, offers to restart through the replaceable RestartAction. Apply itself never switches the
 * running theme; it only saves the choice, and the restart brings it in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalmeVia.Common;

namespace CalmeVia.SetupModule
{
    public partial class AppearancePage : UserControl
    {
        public AppearancePage()
        {
            // Set before InitializeComponent so the bindings the XAML creates resolve against the
            // view model from the start.
            DataContext = new AppearanceViewModel();
            InitializeComponent();
        }
    }

    // One theme card in the appearance gallery - the id, name and the colours a theme paints.
    public class ThemeCard : System.ComponentModel.INotifyPropertyChanged
    {
        public ThemeCard(ExTheme theme)
        {
            Theme = theme;
            // Angle 90 runs the gradient downward, from the BarTop colour at the top to BarBottom
            // at the bottom; unlike the solid brushes below, it is built once per card.
            Bar = new LinearGradientBrush(theme.Color("BarTop"), theme.Color("BarBottom"), 90);
            Bar.Freeze();
        }

        public ExTheme Theme { get; }
        public string Name { get { return Theme.Name; } }
        public string Description { get { return Theme.Description; } }

        public Brush Window          { get { return Solid("Window"); } }
        public Brush Panel           { get { return Solid("Panel"); } }
        public Brush Border          { get { return Solid("Border"); } }
        public Brush Text            { get { return Solid("Text"); } }
        public Brush TextMuted       { get { return Solid("TextMuted"); } }
        public Brush Bar             { get; }
        public Brush BarText         { get { return Solid("BarText"); } }
        public Brush Accent          { get { return Solid("Brand"); } }
        public Brush Category        { get { return Solid("Category"); } }
        public Brush Item            { get { return Solid("Item"); } }
        public Brush Primary         { get { return Solid("Primary"); } }
        public Brush Warning         { get { return Solid("Warning"); } }
        public Brush Danger          { get { return Solid("Danger"); } }

        /// <summary>
        /// Makes a new frozen brush on each property read, so every reader gets its own brush;
        /// frozen brushes cannot be changed and may be shared across threads.
        /// </summary>
        private Brush Solid(string name)
        {
            var brush = new SolidColorBrush(Theme.Color(name));
            brush.Freeze();
            return brush;
        }

        private bool _inUse;
        public bool InUse
        {
            get { return _inUse; }
            // Raises the change for InUseVisibility rather than InUse, so bindings on the
            // visibility, which derives from this flag, refresh.
            set { _inUse = value; Changed("InUseVisibility"); }
        }

        private bool _nextStart;
        public bool NextStart
        {
            get { return _nextStart; }
            set { _nextStart = value; Changed("NextStartVisibility"); }
        }

        public Visibility InUseVisibility { get { return InUse ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility NextStartVisibility { get { return NextStart ? Visibility.Visible : Visibility.Collapsed; } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Changed(string name) { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name)); }
    }

    public class AppearanceViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public AppearanceViewModel()
        {
            Cards = ThemeManager.Themes.Select(x => new ThemeCard(x)).ToList();
            ApplyCommand = new ActionCommand(_ => Apply());
            // Marks the cards before any binding reads them; the selection then starts on the
            // saved theme rather than the running one, so after a save without a restart the
            // gallery opens on the pending choice.
            ShowSaved(ThemeManager.ReadSavedThemeId());
            _selectedCard = Cards.First(x => x.Theme.Id == ThemeManager.ReadSavedThemeId());
        }

        public List<ThemeCard> Cards { get; }
        public System.Windows.Input.ICommand ApplyCommand { get; }

        public bool TouchKeyboardOn
        {
            get { return TouchKeyboard.Enabled; }
            // No backing field: the value lives in TouchKeyboard.Enabled, and this property only
            // forwards it and notifies.
            set { TouchKeyboard.Enabled = value; Changed("TouchKeyboardOn"); }
        }

        private ThemeCard _selectedCard;
        public ThemeCard SelectedCard
        {
            get { return _selectedCard; }
            set { _selectedCard = value; Changed("SelectedCard"); }
        }

        /// <summary>
        /// Static and assignable, so the restart step can be swapped; when it is null, Apply still
        /// saves and asks but does not restart.
        /// </summary>
        public static Action RestartAction = ToolsViewModel.RestartApplication;

        private string _status;
        public string Status
        {
            get { return _status; }
            private set { _status = value; Changed("Status"); }
        }

        public void Apply()
        {
            if (SelectedCard == null) return;
            var chosen = SelectedCard.Theme.Id;

            try
            {
                // Saving comes first; if it throws, the error is logged and shown, and the marks
                // and status stay as they were.
                ThemeManager.SaveThemeId(chosen);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Saving the theme to Setup.ini");
                ExMessageBox.Show("The theme could not be saved:\n" + ex.Message, "Appearance", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ShowSaved(chosen);

            // The question is asked only when the saved theme is not the running one, so
            // re-applying the current theme just saves and refreshes the marks. Example: running
            // A, apply B and answer No, and B shows as next start while the status names both.
            if (chosen != ThemeManager.Current.Id &&
                ExMessageBox.Show("'" + SelectedCard.Name + "' is saved for this terminal.\nRestart CalmeVia now to apply it?",
                                  "Appearance", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (RestartAction != null) RestartAction();
            }
        }

        // Marks which card is live right now and which one is saved (and so comes in at the next start).
        private void ShowSaved(string savedId)
        {
            foreach (var card in Cards)
            {
                card.InUse = card.Theme.Id == ThemeManager.Current.Id;
                // NextStart is set only when the saved id differs from the running one, so saving
                // the running theme clears any pending mark.
                card.NextStart = card.Theme.Id == savedId && savedId != ThemeManager.Current.Id;
            }
            Status = savedId == ThemeManager.Current.Id
                ? "In use: " + ThemeManager.Current.Name + "."
                : "In use: " + ThemeManager.Current.Name + ". '" + ThemeManager.Find(savedId).Name + "' shows after CalmeVia restarts.";
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void Changed(string name) { if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name)); }
    }
}
