/*
 * Loads and saves the company profile through one Entity Framework context held for the life of
 * the view model. Load opens a fresh context and picks the current company. Save commits the edits
 * made through bindings on that tracked entity, and Dispose releases the context when the setup
 * window closes.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// MVVM screen for the company profile, opened from the SetupWindow.
    /// </summary>
    public class CompanyViewModel : ViewModelBase, ISetupPageViewModel, IDisposable
    {
        private DataContext _db;
        private Company _company;
        private string _statusMessage;
        private bool _loaded;

        public CompanyViewModel()
        {
            SaveCommand = new ActionCommand(_ => Save());
            ReloadCommand = new ActionCommand(_ => Load());
        }

        public ICommand SaveCommand { get; }
        public ICommand ReloadCommand { get; }

        public Company Company
        {
            get => _company;
            private set { _company = value; OnPropertyChanged(nameof(Company)); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        public void EnsureLoaded()
        {
            if (!_loaded) Load();
        }

        private void Load()
        {
            try
            {
                // Reloading replaces the context, so unsaved edits to the previous Company are
                // dropped rather than carried over.
                _db?.Dispose();
                _db = new DataContext();
                var companyId = Settings.ThisCompany?.Id ?? 0;
                // Falls back to the first company when no current company is set (id 0) or its id
                // is not found.
                Company = _db.CompaniesList.FirstOrDefault(x => x.Id == companyId) ?? _db.CompaniesList.FirstOrDefault();
                StatusMessage = Company == null ? "No company record found." : "";
                _loaded = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Loading company failed");
                Company = null;
                // Left false so the next EnsureLoaded tries again.
                _loaded = false;
                MyMessageBox.MyErrorMessage($"Could not load company:\n{ex.Message}");
            }
        }

        private void Save()
        {
            // Nothing is loaded, or loading failed, so there is no tracked entity to save.
            if (Company == null) return;
            if (string.IsNullOrWhiteSpace(Company.Name))
            {
                MyMessageBox.MyWarning("Enter the company name.", "Cannot save");
                return;
            }
            var vatNo = (Company.TRN ?? "").Trim();
            // An empty VAT number is allowed. A number that fails the check only warns, and the
            // user can still save by answering Yes.
            if (vatNo.Length > 0 && !CustomerRules.IsValidVatNumber(vatNo) &&
                ExMessageBox.Show("The VAT number is not a valid ZATCA VAT number (15 digits, "
                                  + "starting and ending with 3).\nSave anyway?", "VAT number",
                                  System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)
                != System.Windows.MessageBoxResult.Yes)
                return;
            try
            {
                Company.TRN = vatNo;
                // Persists Company because it is tracked by the same context that loaded it.
                _db.SaveChanges();
                Logger.Info("Company info saved");
                StatusMessage = $"Saved at {DateTime.Now:HH:mm:ss}";
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Saving company failed");
                MyMessageBox.MyErrorMessage($"Could not save:\n{ex.Message}");
            }
        }

        /// <summary>ZATCA VAT number format: exactly 15 digits, both the first and last one '3'.</summary>
        private static bool IsValidSaudiVatNumber(string trn) =>
            trn.Length == 15 && trn.All(char.IsDigit) && trn[0] == '3' && trn[14] == '3';

        public void Dispose()
        {
            // Nulling the context makes a later Dispose call do nothing more.
            _db?.Dispose();
            _db = null;
        }
    }
}
