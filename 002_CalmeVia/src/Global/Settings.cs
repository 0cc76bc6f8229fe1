using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CalmeVia.Global
{
    /// <summary>
    /// Process-wide state shared by every window. Nothing here is per-thread or locked.
    /// </summary>
    public static class Settings
    {
        public static Company ThisCompany; //As per login Branch 
        /// <summary>
        /// Must be set before the licence is initialised at startup, which reads its Id and
        /// ThisTerminal's Id.
        /// </summary>
        public static Branch ThisBranch; //As per login Branch 
        public static Terminal ThisTerminal; //As per login Terminal

        public static Printer ThisTerminal_ReceiptPrinter;
        public static Printer ThisTerminal_ReportPrinter;
        public static PrintTemplate ThisTerminal_PrintTemplate; //Used for print receipt for customer

        /// <summary>
        /// Null means nobody is logged in. ShellViewModel.RefreshLogin picks the login or main grid
        /// from it.
        /// </summary>
        public static Employee ThisUser;  //logged User

        public static DateTime DOB;  //Date of Business 

        public static List<AppEvent> appEvents; //List of saved Timer Events from Settings


        public static bool IsMasterLogged = false;
        public static String CurrentUserName = "";

        public static bool AllowAccessLockedTicketInWriteMode = false;

        public static bool ConfirmPrintReceiptOnFullySettled = true;
        /// <summary>
        /// Passed to the translation lookup on every Transilate call.
        /// </summary>
        public static bool IsLocalLanguage = false;

        #region POS Payment Window
        
        public static float PaymentPanelWidth=200;
        public static int PaymentPanelColumnCount = 2;
        
        #endregion POS Payment Window

        public static bool ExecutingTimer = false;
        public static bool PauseAllTimers = false;
        #region ZatchaBLL  

        public static bool ZatchaReporting=false;
        public static bool PausedZatchaAutoReporting = false;

        #endregion ZatchaBLL  
    }
}
