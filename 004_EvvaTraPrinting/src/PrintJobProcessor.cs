/*
 * Turns a text print template into an ordered list of print entries, then sends those entries to a
 * Windows printer through PrintDocument or as plain text to a serial port. PrintReceipt and
 * ProcessPrintJob both copy the printer's geometry into fields, clear thermalPrintBuffer and scan
 * the template top to bottom until the first line starting with "[". Tag lines starting with "<"
 * go to AddTagLineToBuffer, and "{ORDERS}" or "{PAYMENTS}" lines expand through format lines found
 * under the matching "[SECTION]" header further down the template. ProcessPrintJob repeats this
 * for each mapping of a job, choosing printer and template per mapping and filtering orders first.
 * PrintDataGrid separately draws a DataGridView as a bordered table on one page. All of this runs
 * on instance fields (ticket, order lists, font size and style, the buffer, Print_Y), so calls on
 * one instance must not overlap, and font settings carry over from one line and one job to the
 * next.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using Public_Lib;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace EvvaTra.Printing
{
    public class PrintJobProcessor
    {
        /// <summary>
        /// Settings reader, used only by the constructor to load ItemLettersCount.
        /// </summary>
        private Class_Ini ObjIni = new Class_Ini();
        /// <summary>
        /// Page geometry defaults; every print path overwrites these four fields from the chosen
        /// Printer before anything is drawn or measured.
        /// </summary>
        private int PaperWidth = 280;
        private int LeftMargin = 2;
        private int RightMargin = 2;
        private int TopMargin = 10;
        /// <summary>
        /// Print_X is never assigned in this class, so it stays 0 and every text rectangle and grid
        /// column starts at x = 0 in page coordinates.
        /// </summary>
        private int Print_X;
        /// <summary>
        /// Vertical drawing cursor: each page handler resets it to TopMargin and advances it after
        /// every entry it draws.
        /// </summary>
        private int Print_Y;
        private string PrintFontName = "Segoe UI";
        /// <summary>
        /// Font size and style are changed by template tags and read by GetCurrentFont; neither is
        /// reset between lines or jobs, so a size or bold setting persists until another tag
        /// changes it.
        /// </summary>
        private int PrintFontSize = 30;
        /// <summary>
        /// Left at its default value of FontStyle.Regular until an &lt;EB&gt; or &lt;DB&gt; tag
        /// sets it.
        /// </summary>
        private FontStyle PrintFontStyle;

        /// <summary>
        /// Ticket whose totals, payments, QR data and header tokens are written into the template
        /// lines.
        /// </summary>
        private Ticket __Ticket;
        /// <summary>
        /// Maximum character count for item, portion and modifier names before they are cut; 20
        /// unless the settings value overrides it.
        /// </summary>
        private int ItemLettersCount = 20;

        /// <summary>
        /// Grid and header kept between PrintDataGrid and its page handler, which reads them during
        /// Print().
        /// </summary>
        private DataGridView ReportDataGridView;
        private string ReportGridHead = "";
        /// <summary>
        /// Recorded by Pd_BeginPrint so the grid page handler can tell a preview from real
        /// printing.
        /// </summary>
        private PrintAction printAction;

        private List<PrintJobMaping> printMappings;

        /// <summary>
        /// Ordered entries built from the template; GetPaperHeight, the page handler and the serial
        /// writer all read this same list, and it is cleared before each template pass so earlier
        /// output is not printed again.
        /// </summary>
        private List<ThermalPrintBuffer> thermalPrintBuffer = new List<ThermalPrintBuffer>();

        /// <summary>
        /// List that PrintOrders iterates to expand {ORDERS}; null or empty means no order lines
        /// are added.
        /// </summary>
        private List<Order> orders;
        /// <summary>
        /// Its first entry supplies the {:ORDER_NUMBER} and {:ORDER_TIME} tokens. PrintReceipt does
        /// not set it, so in that path those tokens come from the last ProcessPrintJob call on this
        /// instance, or stay unreplaced if it is null.
        /// </summary>
        private List<Order> ordersToBePrint;

        /// <summary>
        /// Only PrintReceipt assigns this. ProcessPrintJob leaves it unchanged, so client tokens
        /// there use the client from the last PrintReceipt call, or are blanked when it is null.
        /// </summary>
        private Client _Client;

        public PrintJobProcessor()
        {
            // Reads key ITMLTRCNT of section PRINT from the settings, passing 20 as the third
            // argument.
            ItemLettersCount = ObjIni.ReadInteger("PRINT", "ITMLTRCNT", 20);
        }

        private Printer printer { get; set; }
        /// <summary>
        /// Full template text; PrintOrders, PrintPayments and PrintModifiers split it again to find
        /// their own "[...]" sections.
        /// </summary>
        private string printTemplateString { get; set; }

        /// <summary>
        /// Builds and prints one template for a ticket on a given printer. Orders, when given, are
        /// filtered to the Normal sub-state before the template runs.
        /// </summary>
        public void PrintReceipt(Ticket ticket, Printer printer, PrintTemplate template, List<Order> OrdersToPrint = null,Client client = null)
        {
            // Stored before the null checks, so even an early return replaces the client used by
            // later calls.
            _Client = client;
            // Any missing required argument ends the call without printing or raising an error.
            if (ticket == null || printer == null || template == null)
                return;

            __Ticket = ticket;
            if (OrdersToPrint != null)
            {
                try
                {
                    // Only orders in the Normal sub-state are printed. If filtering throws,
                    // orders becomes null and PrintOrders then adds no lines.
                    orders = OrdersToPrint.Where(x => x.OrderSubStates == enOrderSubState.Normal).ToList();
                }
                catch
                {
                    orders = null;
                }
            }
            else
            {
                // With no orders passed in, orders becomes null and {ORDERS} expands to nothing.
                orders = OrdersToPrint;
            }

            this.printer = printer;
            // The page handler, GetPaperHeight and the serial writer read these fields rather than
            // the printer object, so they must be set before the buffer is built and printed.
            PaperWidth = this.printer.PageWidth;
            TopMargin = this.printer.TopMargin;
            LeftMargin = this.printer.LeftMargin;
            RightMargin = this.printer.RightMargin;
            PrintFontName = this.printer.FontName;
            printTemplateString = template.TemplateText;

            // Without this clear, entries from the previous receipt on this instance would print
            // again.
            thermalPrintBuffer.Clear();
            // Splitting on '\n' leaves a trailing "\r" on each line of a CRLF template, which is
            // why an otherwise empty line equal to "\r" is skipped below.
            string[] data = printTemplateString.Split('\n');

            foreach (string line2print in data)
            {
                if (!string.IsNullOrEmpty(line2print) && !(line2print == "\r"))
                {
                    string firstChar = line2print.Trim().Substring(0, 1);
                    if (!string.IsNullOrEmpty(firstChar))
                    {
                        // The first "[" line starts the section definitions ([ORDERS], [PAYMENTS],
                        // [MODIFIERS]); those are format lines read by the list expanders, not
                        // printable content, so the main pass stops here.
                        if (firstChar == "[")
                        {
                            break;
                        }
                        // Lines starting with characters other than "<" or "{" are ignored.
                        if (firstChar == "<")
                        {
                            AddTagLineToBuffer(line2print);
                        }
                        else if (firstChar == "{")
                        {
                            AddListLineToBuffer(line2print);
                        }
                    }
                }
            }

            // The buffer is complete only at this point; PrintFromBuffer sends it in one go.
            PrintFromBuffer();
        }

        /// <summary>
        /// Prints a DataGridView as one tall page whose height is computed up front from the row
        /// heights. Returns without printing for a null or empty grid or a null printer.
        /// </summary>
        public void PrintDataGrid(DataGridView dgv, Printer printer, string Header)
        {
            if (dgv == null)
            {
                return;
            }
            if (dgv.Rows.Count < 1)
            {
                return;
            }
            if (printer == null)
            {
                return;
            }
            ReportDataGridView = dgv;
            // Page height is summed before printing because the page handler never requests a
            // second page. Example: three rows of height 22 give 3 × 24 + 5 = 77; a header adds 30
            // (107) and visible column headers add the first row's height, 22, for 129, and
            // TopMargin is added when the paper size is set.
            int pageHeight = 0;
            foreach (DataGridViewRow row in ReportDataGridView.Rows)
            {
                pageHeight += row.Height;
                pageHeight += 2;
            }
            pageHeight += 5;
            if (Header.Trim() != "")
            {
                // The header is stored for the page handler, which draws it only when it is not
                // blank.
                ReportGridHead = Header;
                pageHeight += 30;
            }
            if (ReportDataGridView.ColumnHeadersVisible)
            {
                pageHeight += ReportDataGridView.Rows[0].Height;
            }

            this.printer = printer;
            PaperWidth = this.printer.PageWidth;
            TopMargin = this.printer.TopMargin;
            LeftMargin = this.printer.LeftMargin;
            RightMargin = this.printer.RightMargin;
            PrintFontName = this.printer.FontName;

            try
            {
                // PaperSize is given in hundredths of an inch; zero margins with OriginAtMargins
                // make the drawing origin the paper corner before the page handler's own
                // translation.
                PrintDocument document = new PrintDocument
                {
                    DefaultPageSettings =
                    {
                        Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0),
                        PaperSize = new PaperSize("custom", PaperWidth, pageHeight+TopMargin)
                    },
                    PrinterSettings = {PrinterName =  this.printer.ShareName},
                    OriginAtMargins = true
                };
                // StandardPrintController sends the job without the progress dialog PrintDocument
                // shows by default.
                document.PrintController = new StandardPrintController();
                // BeginPrint runs before the first PrintPage, so printAction is known when the
                // page handler starts.
                document.BeginPrint += new PrintEventHandler(Pd_BeginPrint);
                document.PrintPage += new PrintPageEventHandler(pd_PrintPageFromDataGrid);
                document.Print();
            }
            catch (Exception exception)
            {
                // Errors here are shown to the user and swallowed, unlike the template paths,
                // which rethrow to the caller.
                MessageBox.Show(exception.Message);
            }
        }

        private void Pd_BeginPrint(object sender, PrintEventArgs e)
        {
            // Kept so pd_PrintPageFromDataGrid only removes the hard margin offset when sending to
            // a device.
            printAction = e.PrintAction;
        }

        /// <summary>
        /// Returns a rectangle inset equally on opposite sides, inside both the margin bounds and
        /// the device's printable area. It first intersects the two, then takes the larger inset on
        /// each axis. Example: page right 280, intersection left 10 and right 265 gives insets 10
        /// and 15, so x = 15 and the result runs from 15 to 265.
        /// </summary>
        public RectangleF GetBestPrintableArea(PrintPageEventArgs e)
        {
            RectangleF marginBounds = e.MarginBounds;
            RectangleF printableArea = e.PageSettings.PrintableArea;
            RectangleF pageBounds = e.PageBounds;
            if (e.PageSettings.Landscape)
            {
                // Width/height and X/Y are swapped so the printable area lines up with landscape
                // page bounds.
                printableArea = new RectangleF(printableArea.Y, printableArea.X, printableArea.Height, printableArea.Width);
            }
            RectangleF r = RectangleF.FromLTRB(Math.Max(marginBounds.Left, printableArea.Left), Math.Max(marginBounds.Top, printableArea.Top), Math.Min(marginBounds.Right, printableArea.Right), Math.Min(marginBounds.Bottom, printableArea.Bottom));
            float x = Math.Max(r.Left, pageBounds.Right - r.Right);
            float y = Math.Max(r.Top, pageBounds.Bottom - r.Bottom);
            return RectangleF.FromLTRB(x, y, pageBounds.Right - x, pageBounds.Bottom - y);
        }

        /// <summary>
        /// Draws the stored grid: optional centred header, optional column header row, then each
        /// row as bordered cells, all on this single page.
        /// </summary>
        private void pd_PrintPageFromDataGrid(object sender, PrintPageEventArgs ev)
        {
            Graphics graphics = ev.Graphics;
            if (printAction != PrintAction.PrintToPreview)
            {
                // Shifting by the hard margins makes drawing coordinates relative to the paper
                // edge on a real device; a preview has no hard margins, so it is left alone.
                graphics.TranslateTransform(-ev.PageSettings.HardMarginX, -ev.PageSettings.HardMarginY);
            }
            RectangleF bestPrintableArea = GetBestPrintableArea(ev);

            // Outlines the area from GetBestPrintableArea in red on the printed page.
            graphics.DrawRectangle(Pens.Red, bestPrintableArea.X, bestPrintableArea.Y, bestPrintableArea.Width - 1f, bestPrintableArea.Height - 1f);
            Print_Y = TopMargin;
            int printX;
            int printableWidth = PaperWidth - (LeftMargin + RightMargin);

            var font = new Font(PrintFontName, 10f, FontStyle.Regular);
            // Indexed by column.Index; sized to at least 5 entries.
            int[] printColWidth = new int[Math.Max(5, ReportDataGridView.Columns.Count)];
            int totalColumnWidth = 0;
            int columnPercent;
            StringAlignment lineAlignment;
            string rowHeightList;
            int rowHeightTotal;
            foreach (DataGridViewColumn column in ReportDataGridView.Columns)
            {
                totalColumnWidth += column.Width;
            }
            columnPercent = 0;
            foreach (DataGridViewColumn column in ReportDataGridView.Columns)
            {
                // Each column gets its integer percentage of the grid width applied to the
                // printable width. Example: widths 100, 50, 50 (total 200) give 50, 25 and 25
                // percent; with a printable width of 276 that is 138, 69 and 69. Integer division
                // truncates, so the columns can add up to less than the printable width.
                columnPercent = (column.Width * 100 / totalColumnWidth);
                printColWidth[column.Index] = Convert.ToInt16((printableWidth * columnPercent) / 100);

            }
            if (ReportGridHead.Trim() != "")
            {

                // Drawn 5 units below the cursor and centred on that y value by
                // Print_XCentreString.
                Print_XCentreString(ev, ReportGridHead, font, Color.Black, Print_Y + 5);
                Print_Y += 30;
            }
            if (ReportDataGridView.ColumnHeadersVisible)
            {
                printX = Print_X;
                foreach (DataGridViewColumn column in ReportDataGridView.Columns)
                {
                    // Header cells are a fixed 30 high, centred horizontally and drawn at the top
                    // of the cell, with borders.
                    PrintStringInRectangle(ev, column.HeaderText, font, Color.Black, printX, Print_Y, printColWidth[column.Index], 30, StringAlignment.Center, StringAlignment.Near);
                    printX += printColWidth[column.Index];
                }
                Print_Y += 30;
            }
            rowHeightList = "";
            rowHeightTotal = 0;
            foreach (DataGridViewRow row in ReportDataGridView.Rows)
            {
                printX = Print_X;
                foreach (DataGridViewColumn column in ReportDataGridView.Columns)
                {
                    // Only the grid column's MiddleLeft and MiddleRight settings are carried over;
                    // every other alignment prints centred.
                    if (column.DefaultCellStyle.Alignment == DataGridViewContentAlignment.MiddleLeft)
                    {
                        lineAlignment = StringAlignment.Near;
                    }
                    else if (column.DefaultCellStyle.Alignment == DataGridViewContentAlignment.MiddleRight)
                    {
                        lineAlignment = StringAlignment.Far;
                    }
                    else
                    {
                        lineAlignment = StringAlignment.Center;
                    }

                    // Convert.ToString turns a null cell value into an empty string, so empty
                    // cells still draw a bordered box.
                    PrintStringInRectangle(ev, Convert.ToString(row.Cells[column.Index].Value), font, Color.Black, printX, Print_Y, printColWidth[column.Index], row.Height,lineAlignment, StringAlignment.Near);
                    printX += printColWidth[column.Index];
                }
                // Rows are stacked at exactly their grid height; the extra 2 per row added when
                // sizing the page is left over as space at the bottom.
                Print_Y += row.Height;
                rowHeightTotal += row.Height;
                rowHeightList = rowHeightList + rowHeightTotal.ToString() + ",";
            }

        }

        /// <summary>
        /// Runs every mapping of a print job for one ticket, each with its own printer and
        /// template. When orders are passed in, each mapping filters them by eligibility group and
        /// order state and, with PrintOnlyIfOrdersExist, is skipped if nothing is left. An invalid
        /// or empty eligibility group throws and stops the remaining mappings.
        /// </summary>
        public void ProcessPrintJob(PrintJob printJob, Ticket ticket, List<Order> Orders2Print, bool PrintOnlyIfOrdersExist = true)
        {

            if (printJob == null || ticket == null)
            {
                return;
            }
            // Both lists are set afresh for every job, so a reused instance never keeps the
            // previous ticket's orders. The ORDER_NUMBER and ORDER_TIME tokens read the first entry
            // of ordersToBePrint.
            ordersToBePrint = ticket.Orders.ToList();
            orders = Orders2Print;
            __Ticket = ticket;
            printMappings = printJob.PrintJobMapings.ToList();
            // One data context serves the eligibility lookups of every mapping in this job.
            DataContext context = new DataContext();
            using (List<PrintJobMaping>.Enumerator enumerator = printMappings.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var pjm = enumerator.Current;


                    // Order filtering only happens when orders are passed in. With a null or empty
                    // list no mapping is skipped for having no orders.
                    if (Orders2Print != null && Orders2Print.Count() > 0)
                    {
                        // Reset for each mapping so every mapping filters the full list passed in,
                        // not the previous mapping's result.
                        orders = Orders2Print;
                        ordersToBePrint = orders;
                        if (pjm.EligibilityGroupId > 0)
                        {
                            // A mapping that names a group missing from the data context raises an
                            // exception that ends the whole job.
                            EligibleItemGroup group = context.EligibleItemGroupsList.FirstOrDefault(x => x.Id == pjm.EligibilityGroupId);
                            if (group == null)
                            {
                                throw new Exception(string.Format("Invalid eligible group (Id:{0})", pjm.EligibilityGroupId));
                            }
                            if ((group.MenuItemPortions == null) || (group.MenuItemPortions.Count < 1))
                            {
                                throw new Exception("No Items found in Eligible group " + group.Name);
                            }
                            List<MenuItemPortion> ItemPortions = group.MenuItemPortions.ToList();
                            // Keeps orders whose portion is in the group, in their original order.
                            // The break stops an order being added twice when two group portions
                            // share its id. Example: orders with portion ids 4, 7, 9 and a group
                            // holding 7 and 9 keep the last two.
                            ordersToBePrint = new List<Order>();
                            foreach (Order item in orders)
                            {
                                foreach (MenuItemPortion portion in ItemPortions)
                                {
                                    if (item.MenuItemPortionId == portion.Id)
                                    {
                                        ordersToBePrint.Add(item);
                                        break;
                                    }
                                }
                            }
                        }
                        // All means no filter for that state. Both filters run on the list
                        // from the eligibility step, or on the orders passed in when this mapping
                        // has no group.
                        if (pjm.OrderState != enOrderState.All)
                        {
                            // Both filters test the Pre* state fields of the order, not
                            // OrderSubStates, which PrintReceipt uses.
                            ordersToBePrint = ordersToBePrint.Where(x => x.PreOrderStates == pjm.OrderState).ToList();
                        }
                        if (pjm.OrderSubState != enOrderSubState.All)
                        {
                            ordersToBePrint = ordersToBePrint.Where(x => x.PreOrderSubStates == pjm.OrderSubState).ToList();
                        }

                        // PrintOrders reads orders, so the filtered list must be placed here
                        // before the template pass.
                        orders = ordersToBePrint;
                        // When PrintOnlyIfOrdersExist is false, the mapping still prints its
                        // template, with no order lines.
                        if (PrintOnlyIfOrdersExist && orders.Count < 1)
                        {
                            continue;
                        }
                    }
                    // When no orders were passed in, every mapping reaches this point:
                    // ordersToBePrint stays the ticket's full order list and orders stays null or
                    // empty, so {ORDERS} adds nothing.
                    printer = pjm.Printer;

                    PaperWidth = printer.PageWidth;
                    TopMargin = printer.TopMargin;
                    LeftMargin = printer.LeftMargin;
                    RightMargin = printer.RightMargin;
                    PrintFontName = printer.FontName;
                    printTemplateString = pjm.PrintTemplate.TemplateText;

                    // Cleared per mapping so each printer receives only its own template's
                    // entries.
                    thermalPrintBuffer.Clear();
                    string[] data = printTemplateString.Split('\n');

                    foreach (string line2print in data)
                    {
                        if (!string.IsNullOrEmpty(line2print) && !(line2print == "\r"))
                        {
                            string firstChar = line2print.Trim().Substring(0, 1);
                            if (!string.IsNullOrEmpty(firstChar))
                            {
                                if (firstChar == "[")
                                {
                                    break;
                                }
                                if (firstChar == "<")
                                {
                                    AddTagLineToBuffer(line2print);
                                }
                                else if (firstChar == "{")
                                {
                                    AddListLineToBuffer(line2print);
                                }
                            }
                        }
                    }

                    // Each mapping is printed before the next one starts, so a failure here leaves
                    // later mappings unprinted.
                    PrintFromBuffer();
                }
            }
        }

        /// <summary>
        /// Sends the buffer by the printer's type; any other printer type prints nothing. Errors
        /// are wrapped in a new exception carrying the same message and the original as inner
        /// exception.
        /// </summary>
        private void PrintFromBuffer()
        {
            try
            {
                switch (printer.PrinterType)
                {
                    case enPrinterType.Normal:
                        PrintFromBuffer2NormalPrinter();
                        break;
                    case enPrinterType.Port:
                        PrintFromBuffer2PortPrinter();
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the buffer as plain text lines to the printer's serial port; fonts, alignment and
        /// images play no part here.
        /// </summary>
        private void PrintFromBuffer2PortPrinter()
        {
            if (thermalPrintBuffer == null)
            {
                return;
            }

            // An empty buffer returns before the port is opened.
            if (thermalPrintBuffer.Count() < 1)
            {
                return;
            }
            Print_Y = TopMargin;
            int paperWidth = PaperWidth;
            int leftMargin = LeftMargin;
            int rightMargin = RightMargin;

            using SerialPort spForPrinting = new SerialPort();

            spForPrinting.PortName = printer.PortName;
            spForPrinting.BaudRate = printer.PortBaudRate;
            spForPrinting.DataBits = printer.PortDataBits;
            // StopBits and Parity are parsed from the printer's stored names (for example "One" or
            // "None"); a name that matches no enum member throws ArgumentException before the port
            // opens.
            spForPrinting.StopBits = (StopBits) Enum.Parse(typeof (StopBits), printer.PortStopBits);
            spForPrinting.Parity = (Parity)Enum.Parse(typeof(Parity), printer.PortParityBits);
            // A write that blocks for more than 500 ms throws TimeoutException, which
            // PrintFromBuffer rethrows to the caller; the port is still closed as this method
            // ends.
            spForPrinting.WriteTimeout = 500;
            // Open throws if the port does not exist or is in use; the exception reaches the
            // caller through PrintFromBuffer.
            spForPrinting.Open();

            if (spForPrinting.IsOpen)
            {
                // Sent once before any text.
                byte[] Buffer = {12}; // Form feed
                spForPrinting.Write(Buffer, 0, 1);

                int i = 0;
                // Only PrintString1 is sent, with a newline before every entry except the first.
                // Breaks, images and lines send empty text, and the right part of a <J> entry is
                // not sent. Example: Left "A", Break, Centre "B" become "A", newline, newline,
                // "B". SerialPort encodes strings as ASCII by default, so characters outside ASCII
                // are replaced.
                foreach ( var buff in thermalPrintBuffer)
                {
                    if (i > 0)
                    {
                        spForPrinting.Write(Environment.NewLine);
                    }
                    spForPrinting.Write(buff.PrintString1 ?? "");
                    i = i + 1;
                }
                // The using declaration also disposes the port when the method ends.
                spForPrinting.Close();
            }
        }

        /// <summary>
        /// Prints the buffer as one custom-sized page whose height is the total from GetPaperHeight
        /// plus TopMargin.
        /// </summary>
        private void PrintFromBuffer2NormalPrinter()
        {
            try
            {
                PrintDocument document = new PrintDocument
                {
                    DefaultPageSettings =
                    {
                        PaperSize = new PaperSize("custom", PaperWidth, GetPaperHeight() + TopMargin)
                    },
                    PrinterSettings = {PrinterName =  printer.ShareName}
                };
                document.PrintController = new StandardPrintController();
                // These margins set MarginBounds, which Print_XCentreString and the image position
                // read; the text rectangles themselves start at Print_X and use their own width.
                document.DefaultPageSettings.Margins.Left = LeftMargin; //Set Margins
                document.DefaultPageSettings.Margins.Right = RightMargin; //Set Margins

                // No BeginPrint handler is attached here, so printAction is not updated by this
                // path.
                document.PrintPage += new PrintPageEventHandler(pd_PrintPageFromBuffer);
                document.Print();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }


        /// <summary>
        /// Draws each buffer entry from top to bottom. Each entry advances Print_Y by the same
        /// amount GetPaperHeight counts, so the content fits the page that was sized for it; no
        /// second page is requested.
        /// </summary>
        private void pd_PrintPageFromBuffer(object sender, PrintPageEventArgs ev)
        {
            if (thermalPrintBuffer == null)
            {
                return;
            }

            if (thermalPrintBuffer.Count() < 1)
            {
                return;
            }
            Print_Y = TopMargin;
            int printableWidth = PaperWidth - (LeftMargin + RightMargin);

            foreach (ThermalPrintBuffer buffer in thermalPrintBuffer)
            {
                switch (buffer.bufferType)
                {


                    case BufferType.LeftText:
                        // DrawString into a rectangle one font-height tall clips text that does
                        // not fit the printable width on one line.
                        PrintStringInRectangle(ev, buffer.PrintString1, buffer.PrintFont, Color.Black, Print_X, Print_Y, printableWidth, buffer.PrintFont.Height, StringAlignment.Near, StringAlignment.Near,false);
                        Print_Y += buffer.PrintFont.Height + 1;
                        break;
                    case BufferType.RightText:
                        PrintStringInRectangle(ev, buffer.PrintString1, buffer.PrintFont, Color.Black, Print_X, Print_Y, printableWidth, buffer.PrintFont.Height, StringAlignment.Far, StringAlignment.Near,false);
                        Print_Y += buffer.PrintFont.Height + 1;
                        break;
                    case BufferType.CenterText:
                        // The text is centred on Print_Y vertically as well as horizontally, so a
                        // centred line sits half a line higher than a left or right line at the
                        // same cursor.
                        Print_XCentreString(ev, buffer.PrintString1, buffer.PrintFont, Color.Black, Print_Y);
                        Print_Y += buffer.PrintFont.Height + 1;
                        break;
                    case BufferType.LeftRightText:
                        // Both parts share one rectangle: the left part is aligned near, the right
                        // part far, both centred vertically.
                        PrintStringInRectangle(ev, buffer.PrintString1, buffer.PrintFont, Color.Black, Print_X, Print_Y, printableWidth, buffer.PrintFont.Height, StringAlignment.Near, StringAlignment.Center,false);
                        PrintStringInRectangle(ev, buffer.PrintString2, buffer.PrintFont, Color.Black, Print_X, Print_Y, printableWidth, buffer.PrintFont.Height, StringAlignment.Far, StringAlignment.Center,false);
                        Print_Y += buffer.PrintFont.Height + 1;
                        break;
                    case BufferType.Break:
                        // Adds exactly the tag's count in page units, with no font involved.
                        Print_Y += buffer.BreakCount;
                        break;
                    case BufferType.Line:
                        printableWidth = PaperWidth - (LeftMargin + RightMargin);
                        // Example: paper width 280 with margins 2 and 2 gives printable width 276,
                        // so the line runs from x = 2 to x = 274.
                        ev.Graphics.DrawLine(Pens.Black, LeftMargin, Print_Y, printableWidth - RightMargin, Print_Y);
                        Print_Y += buffer.SpaceAfterLine;
                        break;
                    case BufferType.Image:
                        try
                        {
                            printableWidth = PaperWidth - (LeftMargin + RightMargin);
                            // Example: MarginBounds left 2 and width 276 give x = 2 + 92 = 94, and
                            // the image is drawn at 94 / 3 = 31 at its own pixel size.
                            int x = ev.MarginBounds.Left + (ev.MarginBounds.Width/3);
                            ev.Graphics.DrawImage(buffer.Img, x/3, Print_Y, buffer.Img.Width, buffer.Img.Height);
                            // Any failure drawing the image is swallowed and the cursor is then
                            // not advanced for it.
                            Print_Y += buffer.Img.Height;
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces "{:TOKEN}" placeholders with ticket, order, client and current-time values. A
        /// null ticket returns the text unchanged. An exception in the outer block returns an empty
        /// string, so the whole line prints blank, while one in the inner block keeps whatever was
        /// already replaced.
        /// </summary>
        private string ReplaceTicketMasterValues(string UnformatedtString)
        {
            if (__Ticket != null)
            {
                try
                {
                    decimal changeDue = 0M;
                    // Change is due only when the sum of tendered amounts exceeds the total with
                    // tax. Example: total 47.50 and tenders of 20 and 30 give tendered 50.00 and
                    // change 2.50.
                    decimal tenderedTotal = __Ticket.Payments.Sum(x => x.TenderedAmount);
                    if (__Ticket.TotalWithTax < tenderedTotal)
                    {
                        changeDue = tenderedTotal - __Ticket.TotalWithTax;
                    }

                    // Order tokens use the first order of ordersToBePrint only; with no order
                    // available they are left in the text.
                    if (UnformatedtString.Trim().Contains("{:ORDER_NUMBER}") || UnformatedtString.Trim().Contains("{:ORDER_TIME}"))
                        if (ordersToBePrint != null)
                        {
                            var firstorder = ordersToBePrint.FirstOrDefault();
                            if (firstorder != null)
                            {
                                UnformatedtString = UnformatedtString.Replace("{:ORDER_NUMBER}",
                                    firstorder.OrderNumber.ToString());
                                UnformatedtString = UnformatedtString.Replace("{:ORDER_TIME}",
                                    firstorder.CreatedDateTime.ToShortTimeString());
                            }
                        }

                    // "{:TICKET_NUMBER}" is not a substring of "{:TICKET_NUMBER_DOB}" because of
                    // the closing brace, so replacing the shorter token first does not damage the
                    // longer one; the same holds for ORDER_SOURCE and ORDER_SOURCE_ID.
                    UnformatedtString = UnformatedtString.Replace("{:TICKET_NUMBER}", __Ticket.TicketNumber.ToString());
                    UnformatedtString = UnformatedtString.Replace("{:TICKET_NUMBER_DOB}", __Ticket.TicketNumberDOB.ToString());
                    UnformatedtString = UnformatedtString.Replace("{:DOB}", __Ticket.DOB.ToShortDateString());
                    UnformatedtString = UnformatedtString.Replace("{:TICKET_LONGDATE}", __Ticket.TransactionDate.ToLongDateString());
                    UnformatedtString = UnformatedtString.Replace("{:TICKET_TIME}", __Ticket.TransactionDate.ToShortTimeString());
                    // Without a ticket type the {:TICKET_TYPE} token stays in the printed text.
                    if (__Ticket.TicketType != null)
                    {
                        UnformatedtString = UnformatedtString.Replace("{:TICKET_TYPE}", __Ticket.TicketType.Name);
                    }
                    try
                    {
                        UnformatedtString = UnformatedtString.Replace("{:ORDER_SOURCE}", __Ticket.OrderSourceName??"");
                        UnformatedtString = UnformatedtString.Replace("{:ORDER_SOURCE_ID}", __Ticket.channelOrderDisplayId ?? "");
                        // "N2" gives two decimals with group separators in the current culture,
                        // for example 1234.5 prints as "1,234.50" under en-US.
                        UnformatedtString = UnformatedtString.Replace("{:DISCOUNT_TOTAL}", __Ticket.TotalDiscount.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:TAX_TOTAL}", __Ticket.TotalTax.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:TICKET_TOTAL}", __Ticket.TotalAfterDiscount.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:NET_TOTAL}", __Ticket.TotalWithTax.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:PAID_TOTAL}", __Ticket.TotalPaid.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:TENDERED_TOTAL}", tenderedTotal.ToString("N2"));
                        UnformatedtString = UnformatedtString.Replace("{:CHANGE_DUE}", changeDue.ToString("N2"));
                       
                        // These use the clock at the time the line is buffered.
                        UnformatedtString = UnformatedtString.Replace("{:PRINT_SHORT_TIME}", DateTime.Now.ToShortTimeString());
                        UnformatedtString = UnformatedtString.Replace("{:PRINT_LONG_TIME}", DateTime.Now.ToLongTimeString());
                        UnformatedtString = UnformatedtString.Replace("{:PRINT_SHORT_DATE}", DateTime.Now.ToShortDateString());
                        UnformatedtString = UnformatedtString.Replace("{:PRINT_LONG_DATE}", DateTime.Now.ToLongDateString());

                    }
                    catch (Exception) { }
                    // Without an entity the table tokens stay in the printed text.
                    if (__Ticket.Entity != null)
                    {
                        UnformatedtString = UnformatedtString.Replace("{:TABLE_NUMBER}", __Ticket.Entity.Number.ToString());
                        UnformatedtString = UnformatedtString.Replace("{:TABLE_NAME}", __Ticket.Entity.Name);
                    }
                   
                    // String.Replace treats a null replacement as empty, so a missing user name
                    // removes the token.
                    UnformatedtString = UnformatedtString.Replace("{:EMPLOYEE_NAME}", __Ticket.LastModifiedUserName);

                    if (_Client != null)
                    {
                        UnformatedtString = UnformatedtString.Replace("{:CLIENT_NAME}", _Client.Name);
                        UnformatedtString = UnformatedtString.Replace("{:CLIENT_ADDRESS}", _Client.Address);
                        UnformatedtString = UnformatedtString.Replace("{:CLIENT_CONTACT}", _Client.ContactNumber);
                        UnformatedtString = UnformatedtString.Replace("{:CLIENT_TRN}", _Client.TRN);
                    }
                    // Runs whether or not a client exists: with a client it removes only tokens
                    // left over, and without one it blanks all four.
                    UnformatedtString = UnformatedtString.Replace("{:CLIENT_NAME}", "");
                    UnformatedtString = UnformatedtString.Replace("{:CLIENT_ADDRESS}", "");
                    UnformatedtString = UnformatedtString.Replace("{:CLIENT_CONTACT}", "");
                    UnformatedtString = UnformatedtString.Replace("{:CLIENT_TRN}", "");
                }
                catch (Exception)
                {
                    // The caller still adds an entry, so the line prints as an empty row of the
                    // current font's height.
                    return "";
                }
            }
            return UnformatedtString;
        }

        /// <summary>
        /// Sums the vertical space pd_PrintPageFromBuffer will use: break counts, line spacing,
        /// image heights, and font height plus 1 for every text entry. Example: two text lines at
        /// font height 40, "&lt;BREAK&gt;10" and one "&lt;LINE&gt;" give 82 + 10 + 1 = 93. An image
        /// whose height cannot be read adds nothing.
        /// </summary>
        private int GetPaperHeight()
        {
            if (thermalPrintBuffer == null)
            {
                return 0;
            }

            if (thermalPrintBuffer.Count() < 1)
            {
                return 0;
            }

            int paperHeight = 0;
            foreach (ThermalPrintBuffer buffer in thermalPrintBuffer)
            {
                if (buffer.bufferType == BufferType.Break)
                {
                    paperHeight += buffer.BreakCount;
                }
                else if (buffer.bufferType == BufferType.Line)
                {
                    paperHeight += buffer.SpaceAfterLine;
                }
                else if (buffer.bufferType == BufferType.Image)
                {
                    try
                    {
                        paperHeight += buffer.Img.Height;
                    }
                    catch (Exception) { }
                    
                }
                    else
                {
                    paperHeight += (buffer.PrintFont.Height + 1);
                }
            }
            return paperHeight;
        }

        private System.Drawing.Font GetCurrentFont()
        {
            // A new font is built on each call from the current name, point size and style, so
            // every entry keeps the settings in force when it was added.
            return new System.Drawing.Font(PrintFontName, PrintFontSize, PrintFontStyle);
        }

        private void PrintBarcode(PrintPageEventArgs ev, string TagLine)
        {
        }

        /// <summary>
        /// Only an exact "{ORDERS}" or "{PAYMENTS}" after trimming is expanded; any other brace
        /// line adds nothing.
        /// </summary>
        private void AddListLineToBuffer(string ListLine)
        {


            if (ListLine.Trim() == "{ORDERS}")
            {
                PrintOrders();
                return;
            }
            if (ListLine.Trim() == "{PAYMENTS}")
            {
                PrintPayments();
                return;
            }
        }

        /// <summary>
        /// Finds the format lines after the "[PAYMENTS]" header up to the next "[" line, then emits
        /// every format line once per ticket payment with its tokens filled. The results go through
        /// AddTagLineToBuffer, so format lines must be tag lines such as "&lt;L10&gt;..." and may
        /// also use "{:...}" ticket tokens. Without a [PAYMENTS] section nothing is added.
        /// </summary>
        private void PrintPayments()
        {
            List<string> FormatLines = new List<string>();
            FormatLines.Clear();

            string[] Lines = printTemplateString.Split('\n');


            bool SearchFormatLines = false;
            foreach (var Line in Lines)
            {
                if (!string.IsNullOrEmpty(Line) && (Line != "\r"))
                {
                    if (!SearchFormatLines)
                    {
                        if (Line.Trim().Length >= 10)
                        {
                            // A prefix match, so a header line with text after "[PAYMENTS]" also
                            // starts the section.
                            if (Line.Trim().Substring(0, 10) == "[PAYMENTS]")
                            {
                                SearchFormatLines = true;
                            }
                        }
                    }
                    else
                    {
                        if (Line.Trim().Substring(0, 1) == "[")
                        {
                            break;
                        }
                        FormatLines.Add(Line);
                    }
                }
            }


            foreach (var payment in __Ticket.Payments)
            {
                foreach (string Fline in FormatLines)
                {
                    string ln2 = "";
                    // Payment names are cut at a fixed 20 characters, not at ItemLettersCount.
                    ln2 = Fline.Trim().Replace("{PAYMENT_NAME}", (payment.PaymentMode.Name.Length>20?payment.PaymentMode.Name.Substring(0,20):payment.PaymentMode.Name));
                    ln2 = ln2.Trim().Replace("{PAYMENT_AMOUNT}", Convert.ToSingle(payment.Amount).ToString("N2"));
                    AddTagLineToBuffer(ln2.Trim());
                }
            }
        }
        

        /// <summary>
        /// Emits the [ORDERS] format lines once per order in orders, filling item tokens. A format
        /// line that is exactly "{MODIFIERS}" is replaced by that order's modifier lines. A null
        /// orders list adds nothing.
        /// </summary>
        private void PrintOrders(bool GroupItems = true)
        {
            List<string> FormatLines = new List<string>();
            FormatLines.Clear();

            string[] Lines = printTemplateString.Split('\n');


            bool SearchFormatLines = false;
            foreach (var Line in Lines)
            {
                if (!string.IsNullOrEmpty(Line) && (Line != "\r"))
                {
                    if (!SearchFormatLines)
                    {
                        if (Line.Trim().Length >= 8)
                        {
                            if (Line.Trim().Substring(0, 8) == "[ORDERS]")
                            {
                                SearchFormatLines = true;
                            }
                        }
                    }
                    else
                    {
                        if (Line.Trim().Substring(0, 1) == "[")
                        {
                            break;
                        }
                        FormatLines.Add(Line);
                    }
                }
            }



            bool PrintModifiers = false;

            if (orders != null)
            {
               
                foreach (var order in orders)
                {
                    foreach (string Fline in FormatLines)
                    {
                        PrintModifiers = false;
                        // For a "{MODIFIERS}" line the token replacement below still runs, but its
                        // result is discarded and PrintModifiers is called instead.
                        if (Fline.Trim() == "{MODIFIERS}\r" || Fline.Trim() == "{MODIFIERS}")
                        {
                            PrintModifiers = true;
                        }
                        string ln2 = "";

                        ln2 = Fline.Trim().Replace("{QUANTITY}", order.Quantity.ToString("N0"));
                        // Example: with ItemLettersCount 20, "Chicken Caesar Salad Large" prints
                        // as "Chicken Caesar Salad".
                        ln2 = ln2.Trim().Replace("{NAME}", order.MenuItemName.Length > ItemLettersCount ? order.MenuItemName.Substring(0, ItemLettersCount) : order.MenuItemName);

                        if (!string.IsNullOrEmpty(order.MenuItemAltName)) 
                        {
                            ln2 = ln2.Trim().Replace("{ALT_NAME}", order.MenuItemAltName.Length > ItemLettersCount ? order.MenuItemAltName.Substring(0, ItemLettersCount) : order.MenuItemAltName);

                        }
                        else
                        {
                            ln2 = ln2.Trim().Replace("{ALT_NAME}", "");
                        }
                        
                        // Amounts pass through float before "N2" formatting.
                        ln2 = ln2.Trim().Replace("{SUB_AMOUNT}", Convert.ToSingle(order.AmountWithoutTax).ToString("N2"));
                        ln2 = ln2.Trim().Replace("{NET_AMOUNT}", Convert.ToSingle(order.AmountWithTax).ToString("N2"));
                        
                        if (string.IsNullOrEmpty(order.PortionName))
                        {
                            ln2 = ln2.Trim().Replace("{PORTION_NAME}", "");
                            ln2 = ln2.Trim().Replace("{PORTION_ALT_NAME}", "");
                        }
                        else
                        {
                            // A portion named "Normal" prints like having no portion: both portion
                            // tokens are removed.
                            if (order.PortionName == "Normal")
                            {
                                ln2 = ln2.Trim().Replace("{PORTION_NAME}", "");
                                ln2 = ln2.Trim().Replace("{PORTION_ALT_NAME}", "");
                            }
                            else
                            {
                                ln2 = ln2.Trim().Replace("{PORTION_NAME}", order.PortionName.Length > ItemLettersCount ? order.PortionName.Substring(0, ItemLettersCount) : order.PortionName);
                                if (!string.IsNullOrEmpty(order.PortionAltName))
                                {
                                    ln2 = ln2.Trim().Replace("{PORTION_ALT_NAME}", order.PortionAltName.Length > ItemLettersCount ? order.PortionAltName.Substring(0, ItemLettersCount) : order.PortionAltName);
                                }
                                else
                                {
                                    ln2 = ln2.Trim().Replace("{PORTION_ALT_NAME}", "");
                                }
                            }
                        }

                        // The void mark depends on PreOrderSubStates.
                        if (order.PreOrderSubStates == enOrderSubState.Void)
                        {
                            ln2 = ln2.Trim().Replace("{VOID_MARK}", " [CANCELLED]");
                        }
                        else
                        {
                            ln2 = ln2.Trim().Replace("{VOID_MARK}", "");
                        }

                        if (ln2.Trim().Contains("{NOTE}"))
                        {
                            // A null note becomes an empty string.
                            ln2 = ln2.Trim().Replace("{NOTE}", order.Note == null?"":order.Note);
                        }
                        ln2 = ln2.Trim().Replace("{NOTE}", "");


                        if (PrintModifiers)
                        {
                            this.PrintModifiers(order);
                        }
                        else
                        {
                            AddTagLineToBuffer(ln2.Trim());
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Emits the [MODIFIERS] format lines for each modifier of the order. After the line built
        /// from each format line, every direct child modifier is emitted through all of the format
        /// lines. Example: with one format line and a modifier with two children, the output is the
        /// modifier line followed by one line per child.
        /// </summary>
        private void PrintModifiers(Order order)
        {
            List<string> FormatLines = new List<string>();
            FormatLines.Clear();

            string[] Lines = printTemplateString.Split('\n');


            bool SearchFormatLines = false;
            foreach (var Line in Lines)
            {
                if (!string.IsNullOrEmpty(Line) && (Line != "\r"))
                {
                    if (!SearchFormatLines)
                    {
                        if (Line.Trim().Length>=11)
                        {
                            if (Line.Trim().Substring(0, 11) == "[MODIFIERS]")
                            {
                                SearchFormatLines = true;
                            }
                        }
                    }
                    else
                    {
                        if (Line.Trim().Substring(0, 1) == "[")
                        {
                            break;
                        }
                        FormatLines.Add(Line);
                    }
                }
            }


            foreach (var modifier in order.OrderModifiers)
            {
                // Null or empty texts are written back into the modifier object itself as "", so
                // later code can take their Length.
                if (string.IsNullOrEmpty(modifier.OrderModifierText)) modifier.OrderModifierText = "";
                if (string.IsNullOrEmpty(modifier.OrderModifierLocalText)) modifier.OrderModifierLocalText = "";

                foreach (var Fline in FormatLines)
                {
                    string ln2 = "";
                    try
                    {
                        // If the quantity cannot be formatted, the untrimmed format line is used
                        // with {QUANTITY} left in it.
                        ln2 = Fline.Trim().Replace("{QUANTITY}", modifier.Quantity.ToString("N0"));
                    }
                    catch (Exception)
                    {
                        ln2 = Fline;
                    }
                    ln2 = ln2.Trim().Replace("{NAME}", modifier.OrderModifierText.Length > ItemLettersCount ? modifier.OrderModifierText.Substring(0, ItemLettersCount) : modifier.OrderModifierText);
                    ln2 = ln2.Trim().Replace("{ALT_NAME}", modifier.OrderModifierLocalText.Length > ItemLettersCount ? modifier.OrderModifierLocalText.Substring(0, ItemLettersCount) : modifier.OrderModifierLocalText);
                    // Zero or negative prices print no price; a positive price of 1.5 prints "@
                    // 1.50".
                    if (modifier.Price <= 0m)
                    {
                        ln2 = ln2.Trim().Replace("{PRICE}", "");
                    }
                    else
                    {
                        ln2 = ln2.Trim().Replace("{PRICE}", "@ " + modifier.Price.ToString("N2"));
                    }
                    AddTagLineToBuffer(ln2.Trim());
                    if (modifier.ChildOrdereModifiers != null)
                    {
                        PrintChildModifiers(modifier.ChildOrdereModifiers.ToList(), FormatLines);
                    }
                }
            }
        }

        /// <summary>
        /// Emits one level of child modifiers with the parent's format lines; the children's own
        /// ChildOrdereModifiers are not read here.
        /// </summary>
        private void PrintChildModifiers(List<OrderModifier> ChildModifiers, List<string> FormatLines)
        {

            foreach (var modifier in ChildModifiers)
            {
                // Only null values are normalised here; an empty text is already usable.
                if (modifier.OrderModifierText == null) modifier.OrderModifierText = "";
                if (modifier.OrderModifierLocalText == null) modifier.OrderModifierLocalText = "";
              

                foreach (var Fline in FormatLines)
                {
                    string ln2 = "";
                    try
                    {
                        ln2 = Fline.Trim().Replace("{QUANTITY}", modifier.Quantity.ToString("N0"));
                    }
                    catch (Exception)
                    {
                        ln2 = Fline;
                    }
                    // The "- " prefix counts toward the ItemLettersCount limit. It is added to the
                    // printed name only; the child's stored text stays as it is.
                    string childText = "- " + modifier.OrderModifierText;
                    // Example: with ItemLettersCount 20, "Extra Cheese Topping" becomes "- Extra
                    // Cheese Topping" and prints as "- Extra Cheese Toppi".
                    ln2 = ln2.Trim().Replace("{NAME}", childText.Length > ItemLettersCount ? childText.Substring(0, ItemLettersCount) : childText);
                    ln2 = ln2.Trim().Replace("{ALT_NAME}", modifier.OrderModifierLocalText.Length > ItemLettersCount ? modifier.OrderModifierLocalText.Substring(0, ItemLettersCount) : modifier.OrderModifierLocalText);
                    if (modifier.Price <= 0m)
                    {
                        ln2 = ln2.Trim().Replace("{PRICE}", "");
                    }
                    else
                    {
                        ln2 = ln2.Trim().Replace("{PRICE}", "@ " + modifier.Price.ToString("N2"));
                    }
                    AddTagLineToBuffer(ln2.Trim());


                }


            }
        }

        /// <summary>
        /// Recognises one template tag by its prefix and adds the matching buffer entry or changes
        /// the font state. Tags match only in all-upper or all-lower case, and the checks run in
        /// this order so longer tags such as "&lt;LINE&gt;" match before the two-character "&lt;L"
        /// text tag. Any exception shows the message with the template line and skips that line,
        /// and building continues with the next one.
        /// </summary>
        private void AddTagLineToBuffer(string TagLine)
        {
            try
            {
                if ((TagLine.Trim().Length >= 7) && ((TagLine.Trim().Substring(0, 7) == "<BREAK>") || (TagLine.Trim().Substring(0, 7) == "<break>")))
                {
                    int breakCount = 1;
                    if (TagLine.Trim().Length == 7)
                    {
                        breakCount = 1;
                        thermalPrintBuffer.Add(new ThermalPrintBuffer {bufferType = BufferType.Break, BreakCount = breakCount});
                    }
                    else
                    {
                        try
                        {
                            // Example: "<BREAK>10" adds a 10-unit gap; text after the tag that is
                            // not a whole number adds nothing and raises no message.
                            breakCount = Convert.ToInt16(TagLine.Trim().Substring(7));
                            thermalPrintBuffer.Add(new ThermalPrintBuffer {bufferType = BufferType.Break, BreakCount = breakCount});
                        }
                        catch (Exception) { }
                    }
                }
                else if ((TagLine.Trim().Length >= 5) && ((TagLine.Trim().Substring(0, 5) == "<BAR>") || (TagLine.Trim().Substring(0, 5) == "<bar>")))
                {
                }
                else if ((TagLine.Trim().Length >= 8) && ((TagLine.Trim().Substring(0, 8) == "<QRCODE>") || (TagLine.Trim().Substring(0, 8) == "<qrcode>")))
                {
                    try
                    {
                        // Only the ticket's QrCode value is encoded; when it is empty no image is
                        // added.
                        string Data = __Ticket.QrCode;
                        if (!string.IsNullOrEmpty(Data))
                        {
                            QRCodeGenerator qrGenerator = new QRCodeGenerator();
                            // QRCoder's ECC level Q; GetGraphic(3) then draws each module as 3 × 3
                            // pixels.
                            QRCodeData qrData = qrGenerator.CreateQrCode(Data, QRCodeGenerator.ECCLevel.Q);
                            QRCode qrCode = new QRCode(qrData);

                            Image img = qrCode.GetGraphic(3);
                            thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.Image, Img = img,PrintFont = GetCurrentFont() });
                        }
                    }
                    catch (Exception) { }
                }
                else if ((TagLine.Trim().Length >= 5) && ((TagLine.Trim().Substring(0, 5) == "<IMG>") || (TagLine.Trim().Substring(0, 5) == "<img>")))
                {
                    // The image path is everything after "<IMG>" on the trimmed line, so a line end
                    // such as "\r" is not part of it. A missing file ends the line quietly.
                    string Img = TagLine.Trim().Substring(5);
                    try
                    {
                        if (!System.IO.File.Exists(Img)) return;
                        Image image = System.Drawing.Image.FromFile(Img);
                        thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.Image, Img =image,PrintFont = GetCurrentFont() });
                    }
                    catch (Exception) { }

                }
                else if ((TagLine.Trim().Length >= 6) && ((TagLine.Trim().Substring(0, 6) == "<LINE>") || (TagLine.Trim().Substring(0, 6) == "<line>")))
                {
                    // "<LINE>" adds one line with 1 unit of space after it. One digit after the
                    // tag sets the number of lines, and a second digit sets the space after each.
                    // Example: "<LINE>32" adds three lines with 2 units after each. Characters
                    // after the second digit are ignored, and a non-digit raises the message box.
                    if (TagLine.Trim().Length == 6)
                    {
                        thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.Line, SpaceAfterLine = 1,PrintString1 = "", PrintFont = GetCurrentFont() });
                    }
                    else
                    {
                        int count = 0;
                        int spaceAfterLine = 1;
                        if (TagLine.Trim().Length == 7)
                        {
                            count = Convert.ToInt16(TagLine.Trim().Substring(6, 1));
                        }
                        else
                        {
                            count = Convert.ToInt16(TagLine.Trim().Substring(6, 1));
                            spaceAfterLine = Convert.ToInt16(TagLine.Trim().Substring(7, 1));

                        }
                        for (int i = 0; i < count; i++)
                        {
                            thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.Line,SpaceAfterLine = spaceAfterLine, PrintString1 = "", PrintFont = GetCurrentFont() });
                        }

                    }
                }
                else if ((TagLine.Trim().Length >= 4) && ((TagLine.Trim().Substring(0, 4) == "<EB>") || (TagLine.Trim().Substring(0, 4) == "<eb>")))
                {

                    // Bold stays on for every later text entry, and for later jobs on this
                    // instance, until a <DB> tag.
                    PrintFontStyle = FontStyle.Bold;
                }
                else if ((TagLine.Trim().Length >= 4) && ((TagLine.Trim().Substring(0, 4) == "<DB>") || (TagLine.Trim().Substring(0, 4) == "<db>")))
                {
                    PrintFontStyle = FontStyle.Regular;
                }
                else if ((TagLine.Trim().Substring(0, 3) == "<F>") || (TagLine.Trim().Substring(0, 3) == "<f>"))
                {
                    string sf = TagLine.Substring(3, 1);

                }
                else if ((TagLine.Trim().Substring(0, 2) == "<X") || (TagLine.Trim().Substring(0, 2) == "<x"))
                {

                }
                else if ((TagLine.Trim().Substring(0, 2) == "<L") || (TagLine.Trim().Substring(0, 2) == "<l"))
                {

                    // The two characters after "<L" are the point size, one character is skipped,
                    // and the text starts at position 5. Example: "<L12>Total {:NET_TOTAL}" prints
                    // "Total 47.50" at size 12. Positions count on the untrimmed line, so the tag
                    // must start the line. The new size also applies to later entries, including
                    // QR, image and line entries.
                    PrintFontSize = Convert.ToInt16(TagLine.Substring(2, 2));
                    string ln = ReplaceTicketMasterValues(TagLine.Substring(5));
                    thermalPrintBuffer.Add(new ThermalPrintBuffer {bufferType = BufferType.LeftText, PrintString1 = ln, PrintFont = GetCurrentFont()});
                }
                else if ((TagLine.Trim().Substring(0, 2) == "<R") || (TagLine.Trim().Substring(0, 2) == "<r"))
                {

                    PrintFontSize = Convert.ToInt16(TagLine.Substring(2, 2));
                    string ln = ReplaceTicketMasterValues(TagLine.Substring(5));

                    thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.RightText, PrintString1 = ln, PrintFont = GetCurrentFont() });

                }
                else if ((TagLine.Trim().Substring(0, 2) == "<C") || (TagLine.Trim().Substring(0, 2) == "<c"))
                {

                    PrintFontSize = Convert.ToInt16(TagLine.Substring(2, 2));
                    string ln = ReplaceTicketMasterValues(TagLine.Substring(5));

                    thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.CenterText, PrintString1 = ln, PrintFont = GetCurrentFont() });

                }
                else if ((TagLine.Trim().Substring(0, 2) == "<J") || (TagLine.Trim().Substring(0, 2) == "<j"))
                {

                    PrintFontSize = Convert.ToInt16(TagLine.Substring(2, 2));
                    // Splits on '|': the last part is right-aligned and the rest are joined with
                    // two spaces on the left. Example: "<J10>Qty|Item|9.50" gives left "Qty  Item"
                    // and right "9.50". Text without '|' is printed entirely on the right with an
                    // empty left part.
                    string[] parts = ReplaceTicketMasterValues(TagLine.Substring(5)).Split('|');
                    int partsCount = parts.Length;
                    string rtString = parts[(partsCount - 1)];
                    string ltString = "";
                    int joinedPartCount = 0;
                    for (int i = 0; i < (partsCount - 1); i++)
                    {
                        if (joinedPartCount > 0)
                        {
                            ltString += "  ";
                        }
                        ltString += parts[i];
                        joinedPartCount++;
                    }
                    thermalPrintBuffer.Add(new ThermalPrintBuffer {bufferType = BufferType.LeftRightText, PrintString1 = ltString, PrintString2 = rtString, PrintFont = GetCurrentFont() });
                }
            }
            catch (Exception exception)
            {
                // The user sees the failing template line; the buffer keeps everything added
                // before it.
                MessageBox.Show(exception.Message+"\n Template Line: " + TagLine);
            }
        }

        /// <summary>
        /// Adds a centred text entry of one repeated character sized from its measured width.
        /// Example: printable width 276 and a measured width of 10 give 27 characters, then 27 + 18
        /// = 45, because Count / 1.5 is truncated when it is added.
        /// </summary>
        private void FillLineWithChar(PrintPageEventArgs ev, string FIllChar)
        {
            int printableWidth = PaperWidth - (LeftMargin + RightMargin);
            Graphics graphics = ev.Graphics;

            SizeF stringSize = new SizeF();
            stringSize = ev.Graphics.MeasureString(FIllChar, GetCurrentFont());
            int width = (int)stringSize.Width;
            int Count = printableWidth / width;

            Count = Count + (int)(Count / 1.5);
            string FillString = "";
            for (int i = 0; i < Count; i++)
            {
                FillString = FillString + FIllChar;
            }

            thermalPrintBuffer.Add(new ThermalPrintBuffer { bufferType = BufferType.CenterText, PrintString1 = FillString, PrintFont =GetCurrentFont()});

        }
        // To center a text string horizontally onto the page.
        public void Print_XCentreString(PrintPageEventArgs e, string PrintText, Font PrintTextFont, Color PrintTextForeColor, int PrintY)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            // Calculate the middle of the page (assumes left and right margins are the same and no border).
            int x = e.MarginBounds.Left + (e.MarginBounds.Width / 2);
            // With both alignments set to Center, PrintY is the vertical middle of the text rather
            // than its top.
            e.Graphics.DrawString(PrintText, PrintTextFont, new SolidBrush(PrintTextForeColor), x, PrintY, stringFormat);
        }

        /// <summary>
        /// Draws text aligned inside a rectangle, with Si as horizontal and Li as vertical
        /// alignment, and outlines the rectangle unless Border is false. The grid printer keeps the
        /// border for its cells; the buffer printer turns it off.
        /// </summary>
        public void PrintStringInRectangle(
            PrintPageEventArgs e,
            string PrintText,
            Font PrintTextFont, 
            Color PrintTextForeColor,
            int PrintX, int PrintY, int Width, int Height,
            StringAlignment Si = StringAlignment.Center, StringAlignment Li = StringAlignment.Center,
            bool Border = true)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = Si;
            stringFormat.LineAlignment = Li;
            Rectangle drawHere = new Rectangle(PrintX, PrintY, Width,Height);

             // Text that does not fit the rectangle wraps inside it and is clipped at its edges.
             e.Graphics.DrawString(PrintText, PrintTextFont, new SolidBrush(PrintTextForeColor), drawHere, stringFormat);

            if (Border)
            {
                e.Graphics.DrawRectangle(Pens.Black, drawHere);
            }
        }
    }
}
