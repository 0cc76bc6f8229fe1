/*
 * Shell view model that switches between the login pane and the main pane. The switch depends only
 * on whether Settings.ThisUser is set. It also offers a fixed language list, with 1 for English
 * and 2 for Arabic, and the selected id starts at 1. Every property setter raises a change
 * notification, even when the value is unchanged, so bound panes update whenever RefreshLogin
 * runs.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.MyEnums;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Settings;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;


namespace CalmeVia
{
    public class ShellViewModel : ViewModelBase
    {
        public List<KeyValuePair<int, string>> LanguageSelector { get; set; }

        private Visibility _LoginWindowVisibility = Visibility.Collapsed;
        private Visibility _MainWindowVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts at 1, which matches the English entry added in the constructor.
        /// </summary>
        private int _SelectedLanguageId = 1;


        public ShellViewModel()
        {

            LanguageSelector = new List<KeyValuePair<int, string>>();
            LanguageSelector.Add(new KeyValuePair<int, string>(1, "English"));
            LanguageSelector.Add(new KeyValuePair<int, string>(2, "Arabic"));

            // Sets the initial pane once. After a login or logout, RefreshLogin has to be called
            // again because nothing here watches Settings.ThisUser.
            RefreshLogin();
        }

        /// <summary>
        /// The two visibilities are always set as opposites, so exactly one pane is shown.
        /// </summary>
        public void RefreshLogin()
        {
            if (Settings.ThisUser==null)
            {
                LoginWindowVisibility = Visibility.Visible;
                MainWindowVisibility = Visibility.Collapsed;
            }
            else
            {
                LoginWindowVisibility = Visibility.Collapsed;
                MainWindowVisibility = Visibility.Visible;
            }
        }


        public Visibility LoginWindowVisibility
        {
            get
            {
                return _LoginWindowVisibility;
            }
            set
            {
                // Notifies with no equality check, so assigning the same value still refreshes the
                // bindings.
                _LoginWindowVisibility = value;
                OnPropertyChanged("LoginWindowVisibility");
            }
        }


        public Visibility MainWindowVisibility
        {
            get
            {
                return _MainWindowVisibility;
            }
            set
            {
                _MainWindowVisibility = value;
                OnPropertyChanged("MainWindowVisibility");
            }
        }

        public int SelectedLanguageId
        {
            get
            {
                return _SelectedLanguageId;
            }
            set
            {
                _SelectedLanguageId = value;
                OnPropertyChanged("SelectedLanguageId");
            }
        }
    }
}
