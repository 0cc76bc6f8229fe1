using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Explicit values keep each state's number fixed even if members are reordered.
    /// </summary>
    public enum TableTileState
    {
        Available = 0,     // empty, ready to sit
        Occupied = 1,      // ordering in progress (not held)
        BillPrinted = 2,   // bill printed, waiting payment
    }
}
