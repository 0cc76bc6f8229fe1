/*
 * Shows one ticket as a Crystal Reports document inside a WPF window through a hosted Windows
 * Forms viewer, with buttons to print, export to PDF and close. The constructor creates the
 * viewer, places it in WinFormsPanel and calls LoadReport. LoadReport turns the ticket's non-void
 * orders into ObjTranDtlItem rows through ConvertOrdersToTranDtl, and loads the client from the
 * database when only its id is set. It writes a QR image to disk when the ticket has a QrCode,
 * then loads the .rpt file named in the ini settings. It binds the rows and fills the report
 * parameters before handing the document to the viewer. From then on the viewer's ReportSource
 * holds the document, which printing, export and OnClosed all reach through it.
 */
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CrystalDecisions.CrystalReports.Engine;
using EvvaTra.Domain;
using System.Data;
using System.Windows.Forms;
using System.IO;
using CalmeVia.Common;

namespace CalmeVia.TicketModule
{
    /// <summary>
    /// Interaction logic for CrystalReportPrintTicket.xaml
    /// </summary>
    public partial class CrystalReportPrintTicket : Window
    {
        /// <summary>
        /// Used only to load the ticket's client when it was not loaded with the ticket.
        /// </summary>
        DataContext db = new DataContext();

        Public_Lib.Class_Ini ObjIni = new Public_Lib.Class_Ini();

        /// <summary>
        /// A Windows Forms control. Once a document is assigned to its ReportSource, the window
        /// closes and disposes that document in OnClosed.
        /// </summary>
        CrystalDecisions.Windows.Forms.CrystalReportViewer reportViewer;

        /// <summary>
        /// Kept after loading so export can name the PDF after the ticket.
        /// </summary>
        private readonly EvvaTra.Domain.Models.Ticket.Ticket _ticket;

        public CrystalReportPrintTicket(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            InitializeComponent();

            _ticket = ticket;

            // Initialize the CrystalReportViewer
            reportViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer
            {
                Dock = DockStyle.Fill,
                ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None,
                ShowRefreshButton = true,
                ShowCloseButton = false
            };

            // Add the CrystalReportViewer to the Windows Forms Panel
            WinFormsPanel.Controls.Add(reportViewer);

            // Load the report into the viewer
            LoadReport(_ticket);


        }
        /// <summary>
        /// Any early return or caught error leaves the viewer without a report. Print and export
        /// then have nothing to act on, and export reports that no report is loaded.
        /// </summary>
        public void LoadReport(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            ReportDocument report = null;
            try
            {
                // The name from the ini file is joined to the application folder; Path.Combine
                // returns the second part unchanged when it is already a rooted path.
                var reportname = ObjIni.Read("POS", "SALE_RPTFILEPATH", "Sale.rpt");

                // Path to your Crystal Report file
                string reportPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reportname);


                // Voided lines are left out, as in the ticket totals and on the receipt.
                List<ObjTranDtlItem> Receipts = CrystalReportPrintTicket.ConvertOrdersToTranDtl(ticket.Orders.Where(x => x.OrderSubStates != EvvaTra.MyEnums.enOrderSubState.Void).ToList());
                if (Receipts == null)
                {
                    throw new Exception("Invalid Orders!!!");
                }

                // Adds the local name under the item name when they differ; for example "Tea
                // Large" with local name "Chai" becomes "Tea Large\nChai", while equal names are
                // printed once.
                foreach (ObjTranDtlItem item in Receipts)
                {
                    if (item.ItemLocalName == null)
                    {
                        item.ItemLocalName = "";
                    }

                    item.ItemName = item.ItemName + (item.ItemLocalName == item.ItemName ? "" : "\n" + item.ItemLocalName);
                }

                // ClientId is nullable, so the client is looked up only when it has a positive
                // value and the client object is missing; the client parameters below then see it.
                if ((ticket.ClientId != null) && (ticket.ClientId > 0) && (ticket.Client == null))
                {
                    ticket.Client = db.ClientsList.Where(x => x.Id == ticket.ClientId).FirstOrDefault();
                }

                string qrCodePath = "";
                if (!string.IsNullOrEmpty(ticket.QrCode))
                {
                    // The image goes to a folder named after the ticket's LastModifiedUserName
                    // under the application folder, and each load overwrites qrcode.png there.
                    string qrCodeFolder = AppDomain.CurrentDomain.BaseDirectory + "\\" + ticket.LastModifiedUserName;

                    // Ensure the directory exists (to avoid runtime errors)
                    if (!Directory.Exists(qrCodeFolder))
                    {
                        Directory.CreateDirectory(qrCodeFolder);
                    }

                    // Combine directory and filename
                    qrCodePath = qrCodeFolder + @"\qrcode.png";

                    QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                    // Uses error-correction level Q; GetGraphic(5) draws each QR module as 5
                    // pixels square.
                    QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(ticket.QrCode, QRCoder.QRCodeGenerator.ECCLevel.Q);
                    QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);

                    qrCode.GetGraphic(5).Save(qrCodePath, System.Drawing.Imaging.ImageFormat.Png);

                    // Stops before loading the report if the image was not written, so a ticket
                    // with a QrCode is never shown without its image.
                    if (!File.Exists(qrCodePath))
                    {
                        MyMessageBox.MyErrorMessage("Not Found");
                        return;
                    }


                }


                // Check if the file exists
                if (!System.IO.File.Exists(reportPath))
                {
                    // This check comes after the QR image is written, so the image file exists
                    // even when the report cannot be shown.
                    MyMessageBox.MyErrorMessage("Report file not exist!");
                    return;
                }



                // Load the report
                report = new ReportDocument();

                report.Load(reportPath);



                try
                {
                    // The rows are bound as the report's first table; a binding failure is shown
                    // but loading goes on with the parameters.
                    report.Database.Tables[0].SetDataSource(Receipts);
                }
                catch (Exception ex)
                {
                    MyMessageBox.MyErrorMessage(ex.Message);
                }
                // A missing company, name or address becomes empty text.
                report.SetParameterValue("pCompanyName", Global.Settings.ThisCompany?.Name ?? string.Empty);
                report.SetParameterValue("pCompanyAddress", Global.Settings.ThisCompany?.Address ?? string.Empty);

                report.SetParameterValue("pVchDate", ticket.DOB.ToString("dd-MMM-yyyy"));
                try
                {
                    // The time comes from the same DOB value as the date, with "Z" appended; a
                    // failure here is ignored, like in the other wrapped calls below, so the
                    // remaining parameters are still set.
                    report.SetParameterValue("pVchTime", ticket.DOB.ToString("HH:mm:ss") + "Z");

                }
                catch (Exception exx)
                {

                }

                report.SetParameterValue("pRefNo", "");
                report.SetParameterValue("pClientAddress", ticket.Client?.Address ?? string.Empty);
                
                
                report.SetParameterValue("pClientName", ticket.Client?.Name ?? string.Empty);
                report.SetParameterValue("pClientTaxNo", ticket.Client?.TRN ?? string.Empty);


              

                try
                {

                    // The pay mode is always the fixed text "Cash", not read from the ticket's
                    // payments.
                    report.SetParameterValue("pPayModeName", "Cash");

                }
                catch (Exception ex)
                {
                }


                // Both branches give the same parameters empty values; they differ only in
                // pClientLocalName, which gets the client's Name when there is a client.
                if (ticket.Client != null)
                {
                    try
                    {
                        report.SetParameterValue("pClientBuildingNo", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientStreetName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientDistrict", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientPostalCode", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCountryName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCityName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientLocalName", ticket.Client.Name);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCode", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }

                }
                else
                {
                    try
                    {
                        report.SetParameterValue("pClientBuildingNo", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientStreetName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientDistrict", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientPostalCode", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCountryName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCityName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientLocalName", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        report.SetParameterValue("pClientCode", string.Empty);
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // TicketFullNumber is also the default file name on export.
                report.SetParameterValue("pFullVchNo", ticket.TicketFullNumber ?? string.Empty);
                report.SetParameterValue("pTermName", string.Empty);
                report.SetParameterValue("pDueDate", "");
                report.SetParameterValue("pNote", ticket.Note ?? string.Empty);
                // A fixed label, not derived from the ticket's tax figures.
                report.SetParameterValue("pTaxName", "VAT @ 5%");

                
                // The totals are passed as text from ToString, so their format follows the current
                // culture.
                report.SetParameterValue("pTotalBeforeDiscount", ticket.TotalAmount.ToString());
                report.SetParameterValue("pTotalDiscount", ticket.TotalDiscount.ToString());
                report.SetParameterValue("pTotalBeforeTax", ticket.TotalWithoutTax.ToString());

                report.SetParameterValue("pTotalTax", ticket.TotalTax.ToString());
                report.SetParameterValue("pTotalAfterTax", ticket.TotalWithTax.ToString());
                report.SetParameterValue("pTotalInWord", "");

                try
                {
                    report.SetParameterValue("pTotalInWordAr", "");
                }
                catch (Exception)
                {

                }


                //OTHER NULL
                try
                {
                    report.SetParameterValue("pBranchCode", string.Empty);
                    report.SetParameterValue("pBranchName", string.Empty);
                    report.SetParameterValue("pBranchAddress", string.Empty);
                }
                catch (Exception)
                {

                }
                try
                {
                    report.SetParameterValue("pBalanceDue", "");
                    report.SetParameterValue("pTotalPaidAmount", "");
                }
                catch (Exception)
                {

                }
                try
                {
                    report.SetParameterValue("pSalesmanName", "");
                }
                catch (Exception)
                {

                }
                try
                {
                    report.SetParameterValue("pTotalGst", "");
                    report.SetParameterValue("pTotalCGst", "");
                    report.SetParameterValue("pTotalSGst", "");
                    report.SetParameterValue("pTotalCess", "");
                }
                catch (Exception)
                {

                }
                try
                {
                    report.SetParameterValue("pRoundOff", "");
                }
                catch (Exception)
                {

                }




                try
                {
                    // Empty text when the ticket has no QrCode; otherwise it is the full path of
                    // the image written above.
                    report.SetParameterValue("pQrCodePath", qrCodePath);

                }
                catch
                {

                }






                // From here the viewer owns the document, and OnClosed closes and disposes it.
                reportViewer.ReportSource = report;
                reportViewer.Refresh();
            }
            catch (Exception ex)
            {
                // Disposes the document only if the viewer was not yet given it; a document
                // already assigned is left for OnClosed.
                if (report != null && !ReferenceEquals(reportViewer.ReportSource, report))
                {
                    report.Close();
                    report.Dispose();
                }
                MyMessageBox.MyErrorMessage("Error loading report: " + ex.Message, "Error");
            }

        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints whatever the viewer currently shows, through the viewer's own print
                // routine.
                reportViewer.PrintReport();
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage("Error while printing: " + ex.Message);
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the current report source
                ReportDocument report = reportViewer.ReportSource as ReportDocument;
                // ReportSource is null when LoadReport stopped before assigning a document.
                if (report == null)
                {
                    MyMessageBox.MyErrorMessage("No report loaded in viewer.");
                    return;
                }

                // Ask user where to save
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "PDF Files|*.pdf",
                    FileName = _ticket.TicketFullNumber + ".pdf",
                    Title = "Save Report As"
                };

                // A cancelled dialog does nothing and shows no message.
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = saveFileDialog.FileName;

                    // Configure export options
                    ExportOptions exportOpts = report.ExportOptions;
                    PdfRtfWordFormatOptions pdfOptions = new PdfRtfWordFormatOptions();
                    DiskFileDestinationOptions destinationOptions = new DiskFileDestinationOptions
                    {
                        DiskFileName = filePath
                    };

                    // These settings are stored on the shown document's ExportOptions, so they
                    // stay set on it after the export.
                    exportOpts.ExportFormatType = ExportFormatType.PortableDocFormat;
                    exportOpts.ExportDestinationType = ExportDestinationType.DiskFile;
                    exportOpts.FormatOptions = pdfOptions;
                    exportOpts.DestinationOptions = destinationOptions;

                    // Perform export
                    report.Export();

                    MyMessageBox.MyInformation("✅ Report exported successfully to:\n" + filePath, "Export Complete");
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage("❌ Error while exporting: " + ex.Message);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ReportDocument doc = reportViewer.ReportSource as ReportDocument;
            // The source is detached before the document is closed and disposed, so the viewer
            // never refers to a closed document.
            reportViewer.ReportSource = null;
            if (doc != null)
            {
                doc.Close();
                doc.Dispose();
            }
        }

        /// <summary>
        /// Maps each order to one report row. A portion named "Normal" is left out of both names;
        /// otherwise it is appended, for example "Tea" with portion "Large" gives "Tea Large".
        /// ItemCode gets the bare menu item name. Amounts are converted to double and discount and
        /// tax to float, and Unit is blank. Properties not set here keep their default values.
        /// </summary>
        public static List<ObjTranDtlItem> ConvertOrdersToTranDtl(List<EvvaTra.Domain.Models.Ticket.Order> orders)
        {
            return orders.Select(o => new ObjTranDtlItem
            {
                ItemName = o.MenuItemName + (o.PortionName == "Normal" ? "" : " " + o.PortionName),
                ItemCode = o.MenuItemName,
                ItemLocalName = o.MenuItemAltName + (o.PortionName == "Normal" ? "" : " " + o.PortionAltName),
                Qty = o.Quantity.ToString(),
                Unit = "",
                Rate = Convert.ToDouble(o.Price),
                Discount = Convert.ToSingle(o.Discount),
                AmountAfterDiscount = Convert.ToDouble(o.AmountAfterDiscount),
                AmountBeforeTax = Convert.ToDouble(o.AmountWithoutTax),
                Tax = Convert.ToSingle(o.Tax),
                AmountAfterTax = Convert.ToDouble(o.AmountWithTax),
                Note = o.Note
            }).ToList();
        }
    }




    /// <summary>
    /// The row type bound as the report's first table, so its public properties are the columns the
    /// report can read. In this window only the ones set by ConvertOrdersToTranDtl carry values.
    /// </summary>
    public class ObjTranDtlItem
    {

        public string ItemCode { get; set; }            // For sales item code

        public string ItemName { get; set; }            // For sales item name , item description

        public string ItemLocalName { get; set; }       // For sales item alternate name , item local name , item description  

        public string SalesDescription { get; set; }    // For sales item description

        public string PurchaseDescription { get; set; } // For purchase item description

        public string CategoryName { get; set; }        // For sales item category name

        public string CategoryDescription { get; set; } // For sales item category description

        public string HsnCode { get; set; }             // For sales item hsn code

        public string Unit { get; set; }                // For sales unit 

        public string BaseUnit { get; set; }            // For sales base unit

        public string QtyReq { get; set; }              // For Event Booking Module's Requirements , Required Qty

        /// <summary>
        /// Text, not a number: ConvertOrdersToTranDtl fills it with the order quantity already
        /// turned into a string.
        /// </summary>
        public string Qty { get; set; }                 // For sales quantity

        public double Rate { get; set; }                // For sales rate

        public float Pack { get; set; }                 // For sales Item Pack

        public float Cost { get; set; }                 // For sales item Cost

        public float Discount { get; set; }             // For sales item discount

        public float Tax { get; set; }                  // For sales item tax

        public double AmountBeforeDiscount { get; set; }

        public double AmountAfterDiscount { get; set; }

        public double AmountBeforeTax { get; set; }

        public double AmountAfterTax { get; set; }

        public decimal GstPercentage { get; set; }
        public decimal GstAmount { get; set; }

        public decimal CGstPercentage { get; set; }
        public decimal CGstAmount { get; set; }

        public decimal SGstPercentage { get; set; }
        public decimal SGstAmount { get; set; }

        public decimal CessPercentage { get; set; }
        public decimal CessAmount { get; set; }

        public string Note { get; set; }        // Narration , Sales Description

        public string RefNumber { get; set; }   // For Event Item's Reference Number

        public string DriverName { get; set; }          //// For Event Receipt's Driver Name

        public string FromLocation { get; set; }        //// For Event Receipt's From Location

        public string ToLocation { get; set; }          //// For Event Receipt's To Location

        public string DispatchDate { get; set; }          //// For Event Receipt's DispatchDate

    }
}
