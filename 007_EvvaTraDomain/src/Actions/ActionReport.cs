/*
 * Builds raw T-SQL report queries over the transaction detail, transaction master and ticket
 * tables, runs them through a shared data context and maps each result row onto a report model
 * list. Each public method first replaces a from or to date whose year is before 2000 with the
 * current time. It then adds branch or item filter clauses only for positive ids and formats dates
 * with SqlDate, which is inherited from DateTimeLib. Every method overwrites the same query field
 * just before executing it.
 */
using EvvaTra.Domain.Models;
using EvvaTra.Domain.Models.NonDbModels.ReportModels;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    public class ActionReport : DateTimeLib
    {
        string query = "";
        /// <summary>
        /// One context is created per ActionReport instance and reused by every report call on that
        /// instance.
        /// </summary>
        DataContext db = new DataContext();

        /// <summary>
        /// Quantity is the sum of quantity times pack, rounded to 4 decimals; for example, rows
        /// with Qty 3, Pack 12 and Qty 1, Pack 6 give 42. A branch or item id of 0 or less drops
        /// that filter.
        /// </summary>
        public List<InventoryItemTransGroup> GetInventoryItemTransSummary(int BranchId, int TransTypeId, int InventoryItemId, DateTime FromDate, DateTime ToDate)
        {
            // An unset DateTime (year 1) lands here, so it becomes the current moment; the SQL
            // compares only the date part of DOB.
            if (FromDate.Year < 2000) FromDate = DateTime.Now;
            if (ToDate.Year < 2000) ToDate = DateTime.Now;
            // Zero means all types: three SELECTs are joined with UNION. Types above 2 use Qty
            // across the whole range, type 1 uses ReqQty on FromDate only, and type 2 uses ReqQty
            // on ToDate only. Each branch has different TransTypeId values, so UNION cannot merge
            // rows across branches.
            if (TransTypeId == 0)
            {
                query = "SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(Qty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.Qty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + " AND TblTranMas.TransTypeId>2 "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) BETWEEN '{SqlDate(FromDate)}' AND '{SqlDate(ToDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";

                // Type 1 rows are counted from ReqQty and only on the start date, not across the
                // range.
                query = query + " UNION SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(ReqQty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.ReqQty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + " AND TblTranMas.TransTypeId IN (1) "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) = '{SqlDate(FromDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";

                // Type 2 rows are counted from ReqQty and only on the end date.
                query = query + " UNION SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(ReqQty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.ReqQty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + " AND TblTranMas.TransTypeId IN (2) "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) = '{SqlDate(ToDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";
            }
            else if (TransTypeId == (int)MyEnums.enTransType.Open)
            {
                // Open-type quantities come from ReqQty on the start date alone, and rows with
                // ReqQty 0 are skipped.
                query = "SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(ReqQty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.ReqQty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + $" AND TblTranMas.TransTypeId={TransTypeId} "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) = '{SqlDate(FromDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";
            }
            else if (TransTypeId == (int)MyEnums.enTransType.Close)
            {
                // Close-type quantities come from ReqQty on the end date alone.
                query = "SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(ReqQty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.ReqQty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + $" AND TblTranMas.TransTypeId={TransTypeId} "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) = '{SqlDate(ToDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";
            }
            else
            {
                // Every other type sums Qty over the inclusive BETWEEN range, so a FromDate later
                // than ToDate yields no rows.
                query = "SELECT TblTranMas.TransTypeId,InventoryItemId,ROUND(SUM(Qty*Pack),4) Quantity FROM TblTranDetail LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId WHERE TblTranDetail.Qty!=0 "
                    + (BranchId <= 0 ? "" : $" AND TblTranMas.BranchId={BranchId}")
                    + $" AND TblTranMas.TransTypeId={TransTypeId} "
                    + (InventoryItemId <= 0 ? "" : $" AND InventoryItemId={InventoryItemId}")
                    + $" AND (CONVERT(Date,TblTranDetail.DOB) BETWEEN '{SqlDate(FromDate)}' AND '{SqlDate(ToDate)}') GROUP BY TblTranMas.TransTypeId,InventoryItemId";
            }

            // SqlQuery maps columns to InventoryItemTransGroup properties by name, so aliases such
            // as Quantity must match property names.
            return db.Database.SqlQuery<InventoryItemTransGroup>(query).ToList();
        }

        /// <summary>
        /// Lists each detail line of one transaction type in the date range, with branch, item,
        /// base unit and tax template names joined in and rows ordered by item code. The type
        /// filter is always applied, so 0 matches only rows stored with type 0, and zero quantities
        /// are not excluded.
        /// </summary>
        public List<TranDetailReport> GetTranDetailReport(int BranchId, DateTime FromDate, DateTime ToDate, int TransTypeId)
        {
            if (FromDate.Year < 2000) FromDate = DateTime.Now;
            if (ToDate.Year < 2000) ToDate = DateTime.Now;

            query = "SELECT TblTranDetail.TranMasId,TblTranDetail.DOB,TblTranMas.TransTypeId,TblBranchs.Name BranchName,TblTranDetail.InventoryItemId,"
                + "TblInventoryItems.Code InventoryItemCode,TblInventoryItems.Name InventoryItemName,TblInventoryItems.AltName InventoryItemLocalName,"
                + "TblUnits.Code UnitName,ReqQty,Qty,Rate,DiscRate,Cost,TblTaxTemplates.Name TaxName,Amount,Discount,AmountAfterDiscount,TaxAmount,"
                + "AmountWithoutTax,AmountWithTax,TblTranDetail.Note FROM TblTranDetail "
                + "LEFT JOIN TblTranMas ON TblTranMas.Id=TblTranDetail.TranMasId "
                + "LEFT JOIN TblBranchs ON TblBranchs.Id=TblTranMas.BranchId "
                + "LEFT JOIN TblInventoryItems ON TblInventoryItems.Id=TblTranDetail.InventoryItemId "
                + "LEFT JOIN TblUnits ON TblUnits.Id=TblInventoryItems.BaseUnitId "
                + "LEFT JOIN TblTaxTemplates ON TblTaxTemplates.Id=TblTranDetail.TaxTemplateId "
                + $"WHERE TblTranMas.TransTypeId={TransTypeId} "
                + $"AND (CONVERT(Date,TblTranDetail.DOB) BETWEEN "
                + $"'{SqlDate(FromDate)}' AND '{SqlDate(ToDate)}') "
                + (BranchId > 0 ? $" AND TblTranMas.BranchId={BranchId}" : "") + " ORDER BY TblInventoryItems.Code";

            return db.Database.SqlQuery<TranDetailReport>(query).ToList();
        }

        /// <summary>
        /// Sums ticket totals per DOB value and branch, skipping tickets whose TotalAmount is 0.
        /// The grouping uses DOB itself rather than its date, so same-day tickets with different
        /// DOB times stay in separate rows. A branch id of 0 or less includes every branch.
        /// </summary>
        public List<TicketGroupData> GetTicketGroupData(int BranchId, DateTime FromDate, DateTime ToDate)
        {
            if (FromDate.Year < 2000) FromDate = DateTime.Now;
            if (ToDate.Year < 2000) ToDate = DateTime.Now;

            query = "SELECT DOB,BranchId,TblBranchs.Name BranchName,"
                + "SUM(TotalAmount) TotalAmount,SUM(TotalDiscount) TotalDiscount,SUM(TotalAfterDiscount) TotalAfterDiscount,"
                + "SUM(TotalTax) TotalTax,SUM(TotalWithoutTax) TotalWithoutTax,SUM(TotalWithTax) TotalWithTax "
                + "FROM TblTickets LEFT JOIN TblBranchs ON TblBranchs.Id=TblTickets.BranchId WHERE TotalAmount!=0 "
                + (BranchId > 0 ? $" AND BranchId={BranchId}" : "")
                + $" AND (CONVERT(Date,DOB) BETWEEN '{SqlDate(FromDate)}' AND '{SqlDate(ToDate)}') "
                + $"GROUP BY DOB,BranchId,TblBranchs.Name ORDER BY BranchId,DOB";

            return db.Database.SqlQuery<TicketGroupData>(query).ToList();
        }
    }
}
