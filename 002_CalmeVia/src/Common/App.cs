/*
 * Loads the terminal's startup configuration into the shared Global.Settings and Global.Data
 * state. InitializeApp reads ids and options from the ini file and resolves the company, branch
 * and terminal rows. It throws when any id or the business date fails to resolve, then loads
 * printers, active lookup lists and the images in the BMP folder. ReloadGlobalData refreshes the
 * lookup lists, the branch portion rules and the company and terminal rows from the database. It
 * skips its branch, company and terminal steps while those settings are null, so it does their
 * work only after InitializeApp has set them. LoadTerminalPrinters is shared by both methods to
 * resolve the terminal's printers and receipt template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EvvaTra.Domain.Actions;
using Public_Lib;
using EvvaTra.Domain;
using EvvaTra.MyEnums;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.Common
{
    public static class App
    {
        public static void InitializeApp()
        {
            // The ids come from the POS section with 0 passed as the third argument; an id that
            // matches no row stops startup below with an exception naming Setup.ini.
            var ini = new Class_Ini();
            var db = new DataContext();
            var action = new ActionCommon();
            int CompanyId = ini.ReadInteger("POS", "POSCOMPANYID", 0);
            int BranchId = ini.ReadInteger("POS", "POSBRID", 0);
            int TerminalId = ini.ReadInteger("POS", "POSTERMID", 0);
            // Flags are stored as ini integers, and any non-zero value turns the option on, so 1
            // and -1 both give true.
            Global.Settings.AllowAccessLockedTicketInWriteMode = ini.ReadInteger("POS", "ALLOWACCESSLOCKEDTICKETINWRITEMODE", 0) != 0;
            Global.Settings.ConfirmPrintReceiptOnFullySettled = ini.ReadInteger("POS", "CONFIRMPRINTONFULLYSETTLED", 0) != 0;
            Global.Settings.PaymentPanelWidth = ini.ReadInteger("VIEW", "PMTMODEPNLWIDTH", 150);
            Global.Settings.PaymentPanelColumnCount = ini.ReadInteger("VIEW", "PMTMODEPNLCOLCNT", 1);
            Global.Settings.ThisCompany = db.CompaniesList.FirstOrDefault(x => x.Id == CompanyId);
            if (Global.Settings.ThisCompany == null) throw new Exception("Invalid CompanyId in Setup.ini");
            Global.Settings.ThisBranch = db.BranchsList.FirstOrDefault(x => x.Id == BranchId);
            if (Global.Settings.ThisBranch == null) throw new Exception("Invalid BranchId in Setup.ini");
            // This takes the resolved branch id, so it must stay after the branch check above.
            DatabaseStartup.AssignMissingBranchIds(Global.Settings.ThisBranch.Id);
            Global.Settings.ThisTerminal = db.TerminalsList.FirstOrDefault(x => x.Id == TerminalId);
            if (Global.Settings.ThisTerminal == null) throw new Exception("Invalid TerminalId in Setup.ini");
            // The business date is looked up by branch and terminal id, so both must already be
            // resolved; a null result stops startup, otherwise its DOB is stored in
            // Global.Settings.DOB.
            var businessDate = action.GetCurrentBusinessDate(Global.Settings.ThisBranch.Id, Global.Settings.ThisTerminal.Id, "");
            if (businessDate == null) throw new Exception("Invalid Business Date");
            Global.Settings.DOB = businessDate.DOB;

            if (Global.Settings.ThisTerminal != null)
            {
                try
                {
                    // A printer lookup failure is rethrown as a new exception that carries only
                    // the inner message, prefixed with "Error loading printer: ".
                    LoadTerminalPrinters(db);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error loading printer: " + ex.Message);
                }
            }

            // This runs after the settings above because it reads ThisBranch, ThisCompany and
            // ThisTerminal, and it calls LoadTerminalPrinters again on its own context.
            ReloadGlobalData();
            //-------------------- Bitmap List ------------------------
            Global.Data.BmpList = new List<Image>();
            // The images are optional: when there is no BMP folder beside the executable, BmpList
            // stays empty.
            string bmpFolder = AppDomain.CurrentDomain.BaseDirectory + @"BMP";
            if (Directory.Exists(bmpFolder))
            {
                try
                {
                    // Files are added in three passes (.bmp, then .jpg, then .jpeg), each Image
                    // tagged with its bare file name, e.g. logo.bmp. An exception on any file
                    // shows a message and ends all the passes, and images already added stay in
                    // the list.
                    var files = Directory.GetFiles(bmpFolder, "*.bmp");
                    foreach (var file in files)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(file, UriKind.Absolute);
                        bitmap.CacheOption = BitmapCacheOption.OnLoad; // load immediately so the file isn't locked
                        bitmap.EndInit();

                        var image = new Image { Source = bitmap };
                        image.Tag = Path.GetFileName(file);
                        Global.Data.BmpList.Add(image);
                    }
                    var Jpgfiles = Directory.GetFiles(bmpFolder, "*.jpg");
                    foreach (var file in Jpgfiles)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(file, UriKind.Absolute);
                        bitmap.CacheOption = BitmapCacheOption.OnLoad; // load immediately so the file isn't locked
                        bitmap.EndInit();

                        var image = new Image { Source = bitmap };
                        image.Tag = Path.GetFileName(file);
                        Global.Data.BmpList.Add(image);
                    }
                    var jpegfiles = Directory.GetFiles(bmpFolder, "*.jpeg");
                    foreach (var file in jpegfiles)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(file, UriKind.Absolute);
                        bitmap.CacheOption = BitmapCacheOption.OnLoad; // load immediately so the file isn't locked
                        bitmap.EndInit();

                        var image = new Image { Source = bitmap };
                        image.Tag = Path.GetFileName(file);
                        Global.Data.BmpList.Add(image);
                    }
                }


                catch (Exception ex)
                {
                    MyMessageBox.MyErrorMessage(ex.Message, "");
                }
            }
        }

        public static void ReloadGlobalData()
        {
            // StaticData is cleared first, and each list below is replaced rather than merged,
            // holding only rows with IsActive true.
            StaticData.Clear();
            using (var db = new DataContext())
            {
                Global.Data.PaymentModeList = db.PaymentModesList.Where(x => x.IsActive == true).ToList();
                Global.Data.TicketTypeList = db.TicketTypesList.Where(x => x.IsActive == true).ToList();
                Global.Data.OrderSourceList = db.OrderSourcesList.Where(x => x.IsActive == true).ToList();
                // Each refresh reuses the id already stored, and when that row no longer exists
                // the earlier object is kept through the ?? fallback.
                if (Global.Settings.ThisBranch != null)
                    PortionRules.Load(db, Global.Settings.ThisBranch.Id);
                if (Global.Settings.ThisCompany != null)
                    Global.Settings.ThisCompany = db.CompaniesList
                        .FirstOrDefault(x => x.Id == Global.Settings.ThisCompany.Id) ?? Global.Settings.ThisCompany;
                if (Global.Settings.ThisTerminal != null)
                {
                    Global.Settings.ThisTerminal = db.TerminalsList
                        .FirstOrDefault(x => x.Id == Global.Settings.ThisTerminal.Id) ?? Global.Settings.ThisTerminal;
                    LoadTerminalPrinters(db);
                }
            }
        }

        private static void LoadTerminalPrinters(DataContext db)
        {
            var terminal = Global.Settings.ThisTerminal;

            // A null printer or template id gives null. SingleOrDefault throws if more than one
            // row shares the id, and InitializeApp reports that as a printer error.
            Global.Settings.ThisTerminal_ReceiptPrinter = terminal.ReceiptPrinterId == null
                ? null
                : db.PrintersList.SingleOrDefault(x => x.Id == terminal.ReceiptPrinterId);

            Global.Settings.ThisTerminal_ReportPrinter = terminal.ReportPrinterId == null
                ? null
                : db.PrintersList.SingleOrDefault(x => x.Id == terminal.ReportPrinterId);

            Global.Settings.ThisTerminal_PrintTemplate = terminal.ReceiptPrinterTemplateId == null
                ? null
                : db.PrintTemplatesList.SingleOrDefault(x => x.Id == terminal.ReceiptPrinterTemplateId);
        }
    }
}
