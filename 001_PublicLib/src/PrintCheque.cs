/*
 * Renders one cheque leaf from database rows, either as a print preview or as a bitmap image saved
 * to a file the user picks. Both rendering methods store the book and serial numbers and then call
 * GetChequeLeafDetails. That method loads the leaf's amount, date, payee, note and template
 * geometry into private properties, and the template's text rows into ChequeTemplateTable. Each
 * template row names a text and gives its font, position and box size, and FormatChqTexts swaps
 * placeholder names such as "$PAYEE_NAME" for the loaded values. The preview path draws every row
 * in the PrintPage handler on a page turned a quarter turn, while the image path lays the rows out
 * as labels on an off-screen panel.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Threading;

namespace Public_Lib
{
    /// <summary>
    /// GetData, which runs both lookup queries, comes from the Class_SqlServer base.
    /// </summary>
    public class PrintCheque : Class_SqlServer
    {


        Class_Ini ObjIni = new Class_Ini();
        /// <summary>
        /// Converts the template's font style and alignment texts into the Font and StringFormat
        /// values used for drawing.
        /// </summary>
        Class_StringLib ObjStringLib = new Class_StringLib();


        /// <summary>
        /// Together with SerialNo, this identifies the cheque leaf. Both must be at least 1, or
        /// GetChequeLeafDetails loads nothing and returns false.
        /// </summary>
        public Int32 BookNo { get; set; }
        public Int64 SerialNo { get; set; }

        /// <summary>
        /// These geometry and content values are filled from the first row of the leaf query and
        /// keep whatever the last load set. The renderers read them without checking them again.
        /// </summary>
        private Int32 ChequeWidth { get; set; }
        private Int32 ChequeHeight { get; set; }
        private Int32 PaperWidth { get; set; }
        private Int32 PaperHeight { get; set; }
        private Int32 ChequeMarginLeft { get; set; }
        private Int32 ChequeMarginTop { get; set; }
        private Int32 PreprintCurrency { get; set; }
        /// <summary>
        /// The cheque date arrives split into day, month and year by the SQL query. It is rebuilt
        /// into a DateTime only when a "$DATE" row is formatted.
        /// </summary>
        private Int32 ChequeDate_DD { get; set; }
        private Int32 ChequeDate_MM { get; set; }
        private Int32 ChequeDate_YY { get; set; }
        private string ChequeDateFormat { get; set; }
        private decimal ChequeAmount { get; set; }
        private string ChequeClientName { get; set; }
        private string ChequeClientName_ar { get; set; }
        private string ChequeNote { get; set; }
        private Int32 ChequeTemplateId { get; set; }
        /// <summary>
        /// Holds one row per printable text of the template: the placeholder or literal caption,
        /// with its font, alignment, position, pull offsets and box size.
        /// </summary>
        private DataTable ChequeTemplateTable { get; set; }


        /// <summary>
        /// Shared scratch for the SQL text and for the message that GetData fills by reference.
        /// </summary>
        string query = "";
        string ErrMsg = "";

        #region CHEQUE PRINTING
        /// <summary>
        /// Places each row as a label at its raw TxtLeft and TxtTop, without the margins and pull
        /// offsets that the printed page adds. It then asks for a file name and saves a snapshot of
        /// the panel. Returns false if the leaf cannot be loaded or if any step throws.
        /// </summary>
        public bool ChequePrintPreview_Image(Int32 Book_No, Int64 Serial_No)
        {
            BookNo = Book_No;
            SerialNo = Serial_No;
            if (!GetChequeLeafDetails())
            {
                return false;
            }
            string txtName = "";
            Int32 fSize = 0;
            string fStyle = "";
            System.Drawing.Font oFont = null;
            int txtLeft = 0, txtTop = 0;


            try
            {
                Panel OPanel = new Panel();
                OPanel.Width = ChequeWidth;
                OPanel.Height = ChequeHeight;


                foreach (DataRow oRow in ChequeTemplateTable.Rows)
                {
                    Label txtControl = new Label();
                    // AutoSize is off so that the row's width and height fix the label box instead
                    // of the text's own size.
                    txtControl.AutoSize = false;

                    //TEXTS ARE FETCHED FROM DATABASE
                    txtName = Convert.ToString(oRow["TextName"]);
                    string fName = Convert.ToString(oRow["TxtFontName"]);
                    fSize = Convert.ToInt32(oRow["TxtFontSize"]);
                    fStyle = Convert.ToString(oRow["TxtFontStyle"]);
                    txtLeft = Convert.ToInt32(oRow["TxtLeft"]);
                    txtTop = Convert.ToInt32(oRow["TxtTop"]);

                    oFont = new System.Drawing.Font(fName, fSize, ObjStringLib.Text2FontStyle(fStyle));

                    //ASSIGNING VALUES TO TEXT CONTROLS

                    txtControl.Text = FormatChqTexts(txtName);
                    txtControl.Font = oFont;
                    txtControl.Left = txtLeft;
                    txtControl.Top = txtTop;
                    txtControl.Width = Convert.ToInt32(oRow["TxtWidth"]);
                    txtControl.Height = Convert.ToInt32(oRow["TxtHeight"]);

                    OPanel.Controls.Add(txtControl);
                }


                // The bitmap has exactly the cheque's size, so any part of a label lying beyond
                // ChequeWidth or ChequeHeight is left out of the image.
                Bitmap Src = new Bitmap(ChequeWidth, ChequeHeight);
                OPanel.DrawToBitmap(Src, new Rectangle(0, 0, ChequeWidth, ChequeHeight));


                SaveFileDialog Sdlg = new SaveFileDialog();
                Sdlg.Filter = "Bitmap Image (.bmp)|*.bmp|Gif Image (.gif)|*.gif|JPEG Image (.jpeg)|*.jpeg|Png Image (.png)|*.png|Tiff Image (.tiff)|*.tiff|Wmf Image (.wmf)|*.wmf";
                Sdlg.ShowDialog();

                Src.Save(Sdlg.FileName, ImageFormat.Bmp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }



        }

        /// <summary>
        /// Builds a PrintDocument from the loaded template and shows it in a preview dialog, which
        /// raises PrintPage so that pd_PrintPage draws the cheque. Returns true once the dialog
        /// closes, whether or not the user printed.
        /// </summary>
        public bool ChequePrintPreview(Int32 Book_No, Int64 Serial_No)
        {
            BookNo = Book_No;
            SerialNo = Serial_No;
            if (!GetChequeLeafDetails())
            {
                return false;
            }

            try
            {
                PrintDocument printdoc = new PrintDocument();
                // PaperSize takes hundredths of an inch. The template's PaperHeight goes into the
                // width slot and PaperWidth into the height slot, so PaperSize.Width in the page
                // handler carries PaperHeight.
                printdoc.DefaultPageSettings.PaperSize = new PaperSize("A4", PaperHeight, PaperWidth);
                                   printdoc.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("A4",ChequeHeight ,ChequeWidth);

                printdoc.DefaultPageSettings.Margins.Right = ChequeMarginLeft;
                printdoc.DefaultPageSettings.Margins.Bottom = ChequeMarginTop;
                // The handler must be attached before the dialog opens, because the preview
                // renders its pages while it is showing.
                printdoc.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                PrintPreviewDialog ChequePreview = new PrintPreviewDialog();
                ChequePreview.Document = printdoc;
                ChequePreview.ShowDialog();
                return true;
            }
            catch (Exception)
            {
                return false;
            }



        }

        void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            //TEXTS ARE FETCHED FROM DATABASE
            string txtName = "";
            string fName = "";
            Int32 fSize = 0;
            string fStyle = "";
            System.Drawing.Font oFont = null;
            string txtAllign = "";
            int txtLeft = 0, txtTop = 0, txtLeftPull = 0, txtTopPull = 0, txtLeftVal = 0, txtTopVal = 0;
            int txtwidth = 0, txtheight = 0;
            Rectangle formRect;
            // One StringFormat serves every row. Only its Alignment is reset per row, so its other
            // settings stay unchanged from row to row.
            System.Drawing.StringFormat stringFormat = new StringFormat();

            // The page is turned a quarter turn so the cheque prints sideways; after this,
            // positive Y runs toward the left edge of the sheet, so every row's top is pulled back
            // by the paper width to land on the page.
            ev.Graphics.RotateTransform(90);

            foreach (DataRow oRow in ChequeTemplateTable.Rows)
            {
                txtName = Convert.ToString(oRow["TextName"]);
                fName = Convert.ToString(oRow["TxtFontName"]);
                fSize = Convert.ToInt32(oRow["TxtFontSize"]);
                fStyle = Convert.ToString(oRow["TxtFontStyle"]);
                // TxtAllign is text, converted first to a ContentAlignment and then to the
                // horizontal StringAlignment used for drawing.
                txtAllign = Convert.ToString(oRow["TxtAllign"]);
                txtLeft = Convert.ToInt32(oRow["TxtLeft"]);
                txtTop = Convert.ToInt32(oRow["TxtTop"]);
                txtLeftPull = Convert.ToInt32(oRow["TxtLeftPull"]);
                txtTopPull = Convert.ToInt32(oRow["TxtTopPull"]);
                oFont = new System.Drawing.Font(fName, fSize, ObjStringLib.Text2FontStyle(fStyle));
                txtwidth= Convert.ToInt32(oRow["TxtWidth"]);
                txtheight= Convert.ToInt32(oRow["TxtHeight"]);

                // The x position adds the template margin and a per-row pull. For example, TxtLeft
                // 100, MarginLeft 20 and TxtLeftPull -5 give x = 115.
                txtLeftVal = txtLeft + ChequeMarginLeft + txtLeftPull;
                // Example: TxtTop 20, MarginTop 10 and TxtTopPull 5, on a page whose paper width
                // is 350, give y = 20 + 10 + 5 - 350 = -315.
                txtTopVal = txtTop + ChequeMarginTop +txtTopPull-ev.PageSettings.PaperSize.Width;

                stringFormat.Alignment =ObjStringLib.ContentAlignment2StringAllignment(ObjStringLib.Text2ContentAlignment(txtAllign));
                formRect = new Rectangle(txtLeftVal,txtTopVal, txtwidth, txtheight);

                // The text is laid out inside the row's box and wraps at its width. Rows are drawn
                // in table order, so a later row paints over an earlier one where their boxes
                // overlap.
                ev.Graphics.DrawString(FormatChqTexts(txtName), oFont, Brushes.Black,formRect , stringFormat);
            }
        }

        /// <summary>
        /// Maps a template TextName to the text to print. Known placeholders return the loaded leaf
        /// values, while anything else, plain captions included, comes back unchanged, and so does
        /// null. The switches narrow by length and by one character before comparing the full
        /// string. For example, "$AMOUNT_WORDS_EN" has length 16 and 'E' at index 14, so it reaches
        /// the English words branch.
        /// </summary>
        public string FormatChqTexts(string ChqText)
        {
            if (ChqText != null)
            {
                switch (ChqText.Length)
                {
                    case 14:
                        // Index 1 is the letter after the dollar sign: 'A' for "$AMOUNT_FIGURE"
                        // and 'P' for "$PAYEE_NAME_AR".
                        switch (ChqText[1])
                        {
                            case 'A':
                                #region
                                switch (ChqText)
                                {
                                    case "$AMOUNT_FIGURE":
                                        // When the currency is preprinted, the symbol of the
                                        // current UI culture's region leads the figure; otherwise
                                        // stars on both sides fill the space. An amount of 1500
                                        // prints as "**1500**", and 1500.5 as "**1500.5**".
                                        if (PreprintCurrency == 1)
                                        {
                                            //INDICATES CURRENCY IS PREPRINTED
                                            return new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID).ISOCurrencySymbol + " " +
                                                ChequeAmount.ToString("0.##") +
                                                "**";
                                        }
                                        else
                                        {
                                            return "**" + ChequeAmount.ToString("0.##") + "**";
                                        }
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            case 'P':
                                #region
                                switch (ChqText)
                                {
                                    case "$PAYEE_NAME_AR":
                                        return ChequeClientName_ar;
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            default:
                                break;
                        }
                        break;
                    case 16:
                        // The two amount-in-words placeholders share their first 14 characters, so
                        // index 14 alone tells Arabic from English.
                        switch (ChqText[14])
                        {
                            case 'A':
                                #region
                                switch (ChqText)
                                {
                                    case "$AMOUNT_WORDS_AR":
                                        // Words are always produced for the Saudi Arabia currency,
                                        // whatever culture the figure text used for its symbol.
                                        ToWord oToWord = new ToWord(Convert.ToDecimal(ChequeAmount), new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia));
                                        return oToWord.ConvertToArabic();
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            case 'E':
                                #region
                                switch (ChqText)
                                {
                                    case "$AMOUNT_WORDS_EN":
                                        ToWord oToWord = new ToWord(Convert.ToDecimal(ChequeAmount), new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia));
                                        return oToWord.ConvertToEnglish();
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            default:
                                break;
                        }
                        break;
                    case 5:
                        switch (ChqText[1])
                        {
                            case 'D':
                                #region
                                switch (ChqText)
                                {
                                    case "$DATE":
                                        // Rebuilds the date from the three loaded parts. These
                                        // come from a SQL date value, so they form a valid day,
                                        // month and year.
                                        return GetChequeFormatedDate(new DateTime(ChequeDate_YY, ChequeDate_MM, ChequeDate_DD), ChequeDateFormat);
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            case 'N':
                                #region
                                switch (ChqText)
                                {
                                    case "$NOTE":
                                        return ChequeNote;
                                    default:
                                        break;
                                }
                                #endregion
                                break;
                            default:
                                break;
                        }
                        break;
                    // Only "$PAYEE_NAME" has length 11 among the placeholders, so no character
                    // check comes first.
                    case 11:
                        #region
                        switch (ChqText)
                        {
                            case "$PAYEE_NAME":
                                return ChequeClientName;
                            default:
                                break;
                        }
                        #endregion
                        break;
                    default:
                        break;
                }
                // Unknown names fall through to here even when their length matches a placeholder,
                // so a caption of any length prints as written.
                return ChqText;
            }
            else
            {
                return ChqText;
            }
        }

        /// <summary>
        /// Joins day, month and year with hyphens and no zero padding. Day 5 of month 3 gives
        /// "5-3-" followed by the four-digit year.
        /// </summary>
        string GetChequeFormatedDate(DateTime dDate, string sDateFormat)
        {
            int DD, MM, YY;

            DD = dDate.Day;
            MM = dDate.Month;
            YY = dDate.Year;


            return DD + "-" + MM + "-" + YY;
        }

        /// <summary>
        /// Loads everything the renderers need for the leaf named by BookNo and SerialNo, and
        /// reports whether it succeeded. After a false result the properties may hold a mix of old
        /// and new values.
        /// </summary>
        bool GetChequeLeafDetails()
        {
            //READ BOOK DETAILS
            if (BookNo < 1 || SerialNo < 1)
            {
                return false;
            }
            else
            {
                try
                {

                    // Joins the book master to its leaf details, the book's template and the
                    // leaf's client. The filter on the detail serial number keeps only rows where
                    // a matching leaf exists.
                    query = "SELECT" +
                        " " +
                        "TblChqBookMas.PrePrintCurrency ,DAY(TblChqBookDtl.ChqDate) ChqDate_DD,MONTH(TblChqBookDtl.ChqDate) ChqDate_MM,YEAR(TblChqBookDtl.ChqDate) ChqDate_YY ,TblChqBookDtl.ChqAmount ,TblChqBookDtl.Note ,TblChqTemplateMas.Id TemplateId , TblChqTemplateMas.ChqWidth ,TblChqTemplateMas.ChqHeight , TblChqTemplateMas.PaperWidth ,TblChqTemplateMas.PaperHeight , TblChqTemplateMas.MarginLeft ,TblChqTemplateMas.MarginTop ,TblChqTemplateMas.ChqDateFormat ,TblClient.CLIENT_NAME,TblClient.SECOND_NAME" +
                        " " +
                        "FROM" +
                        " " +
                        "TblChqBookMas LEFT JOIN TblChqBookDtl ON TblChqBookMas.Id = TblChqBookDtl.Id LEFT JOIN TblChqTemplateMas ON TblChqBookMas.TemplateId = TblChqTemplateMas.Id LEFT JOIN TblClient ON TblClient.ID = TblChqBookDtl.ClientId" +
                        " WHERE" +
                        " TblChqBookMas.Id =" + BookNo.ToString() + " AND TblChqBookDtl.SerialNum =" + SerialNo.ToString() + "";
                    // If no row comes back, indexing the result throws and the catch below returns
                    // false.
                    DataTable oTable = GetData(query, ref ErrMsg).Tables[0];

                    // A NULL in any integer column, such as a book with no template, makes
                    // Convert.ToInt32 throw, so the whole load fails.
                    ChequeWidth = Convert.ToInt32(oTable.Rows[0]["ChqWidth"]);
                    ChequeHeight = Convert.ToInt32(oTable.Rows[0]["ChqHeight"]);
                    PaperWidth = Convert.ToInt32(oTable.Rows[0]["PaperWidth"]);
                    PaperHeight = Convert.ToInt32(oTable.Rows[0]["PaperHeight"]);
                    ChequeMarginLeft = Convert.ToInt32(oTable.Rows[0]["MarginLeft"]);
                    ChequeMarginTop = Convert.ToInt32(oTable.Rows[0]["MarginTop"]);
                    PreprintCurrency = Convert.ToInt32(oTable.Rows[0]["PrePrintCurrency"]);
                    ChequeDate_DD = Convert.ToInt32(oTable.Rows[0]["ChqDate_DD"]);
                    ChequeDate_MM = Convert.ToInt32(oTable.Rows[0]["ChqDate_MM"]);
                    ChequeDate_YY = Convert.ToInt32(oTable.Rows[0]["ChqDate_YY"]);
                    ChequeDateFormat = Convert.ToString(oTable.Rows[0]["ChqDateFormat"]);
                    // The amount keeps its fraction, so 12.5 stays 12.5 in figures and words.
                    ChequeAmount = Convert.ToDecimal(oTable.Rows[0]["ChqAmount"]);
                    // NULL names and notes become empty strings through Convert.ToString, so they
                    // print as blank text.
                    ChequeClientName = Convert.ToString(oTable.Rows[0]["CLIENT_NAME"]);
                    ChequeClientName_ar = Convert.ToString(oTable.Rows[0]["SECOND_NAME"]);
                    ChequeNote = Convert.ToString(oTable.Rows[0]["Note"]);
                    ChequeTemplateId = Convert.ToInt32(oTable.Rows[0]["TemplateId"]);

                    //READ TEMPLATE DETAILS
                    query = "SELECT * FROM TblChqTemplateDtl WHERE Id=" + ChequeTemplateId + "";
                    // Template rows come back in whatever order the database returns them, and
                    // each one becomes one drawn text or label.
                    ChequeTemplateTable = GetData(query, ref ErrMsg).Tables[0];
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }


            }
        }
        #endregion

    }
}
