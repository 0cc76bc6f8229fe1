/*
 * Reports one point-of-sale ticket to an external invoicing gateway as a simplified tax invoice
 * and records the gateway's answer in the database. ReportSingleSimplifiedTaxTicket loads the
 * ticket and refuses it if a successful REPORTED response is already stored. It then turns the
 * ticket into an invoice header with item lines and payments through TicketToEGSInvoiceMas, posts
 * it as JSON, and on a REPORTED 200 result hands the answer to SaveTicketResponse. Settings read
 * once from an INI file in the constructor supply the identifiers and gateway address, and one
 * DataContext is shared by all methods.
 */
using static TaldaVel.Models.Common.Enums;
using TaldaVel.Models.DatabaseModels;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.Zatca;
using EvvaTra.MyEnums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace CalmeVia.Zatca
{
    public class CalmeViaZatcaLib
    {
        /// <summary>
        /// Holds the text of the raw query run last; each method assigns it just before use, so it
        /// carries nothing between calls.
        /// </summary>
        private string sql;
        private int ZatcaPhase;
        private int Mode;
        private int LastTicketId;

        /// <summary>
        /// The one context used by every method here, so rows added in SaveTicketResponse are saved
        /// through the same instance that loaded the ticket.
        /// </summary>
        DataContext db = new DataContext();

        private Public_Lib.Class_Ini ObjIni = new Public_Lib.Class_Ini();
        private string ClientId = "";
        private string DeviceId = "";
        private string PcUniqueId = "";
        private string BaseAddress = "";

        /// <summary>
        /// Reads the ZATCA section of the INI file once; missing keys fall back to 0, to empty
        /// strings, or, for the gateway address, to a built-in default.
        /// </summary>
        public CalmeViaZatcaLib()
        {
            ZatcaPhase = ObjIni.ReadInteger("ZATCA", "PHASE", 0);
            Mode = ObjIni.ReadInteger("ZATCA", "MODE", 0);
            ClientId = ObjIni.Read("ZATCA", "CLIENTID", "");
            DeviceId = ObjIni.Read("ZATCA", "DEVICEID", "");
            PcUniqueId = ObjIni.Read("ZATCA", "PCUNIQUEID", "");
            LastTicketId = ObjIni.ReadInteger("ZATCA", "LASTTKTID", 0);
            BaseAddress = ObjIni.Read("ZATCA", "EGSAPIURI", "https://egs.gateway.example/api/");
        }

        /// <summary>
        /// Returns true only when the gateway reports the ticket as REPORTED with status 200 and
        /// the response row is stored; every other outcome throws, and the catch rethrows as a
        /// plain Exception carrying only the message.
        /// </summary>
        public async Task<bool> ReportSingleSimplifiedTaxTicket(int TicketId)
        {
            string endPoint = "";
            try
            {
                // Ids below 1 are rejected before any database lookup.
                if (TicketId < 1)
                {
                    throw new Exception("Invalid Document");
                }
                Ticket ticket = db.TicketsList.FirstOrDefault(x => x.Id == TicketId);
                if (ticket == null)
                {
                    throw new Exception("Invalid Document");
                }

                // Only a row that is REPORTED, successful and has status 200 blocks reporting, so
                // a ticket with earlier failed attempts can be sent again; @p0 is bound
                // positionally to TicketId.
                sql = "SELECT COUNT(*) FROM TblZatcaResponse " +
                    "WHERE TicketId=@p0 AND ReportingStatus='REPORTED' AND IsSuccess=1 AND StatusCode=200";
                int count = db.Database.SqlQuery<int>(sql, TicketId).FirstOrDefault();
                if (count > 0)
                {
                    throw new Exception($"TicketID {TicketId} already reported!!!");
                }

                EGSInvoiceMas InvoiceHeader = TicketToEGSInvoiceMas(ticket);
                if (InvoiceHeader == null)
                {
                    throw new Exception("Invalid Invoice");
                }

                // These are set after conversion, overriding whatever the converter left; RefNo is
                // the ticket id as text, so ticket 1045 is sent as "1045".
                InvoiceHeader.ComputerUniqueId = PcUniqueId;
                InvoiceHeader.RefNo = $"{TicketId}";

                // A relative path with no leading slash, so HttpClient appends it to the path of
                // BaseAddress when that address ends with a slash.
                endPoint = "Invoice/ReportInvoiceSingle";
                InvoiceHeader.InvoiceType = ZatcaInvoiceType.Invoice;
                InvoiceHeader.InvoiceTypeCode = ZatcaInvoiceTypeCode.SimplifiedTaxDocument;

                // A new handler and client are built on every call, with headers set from the
                // constructor's settings.
                HttpClientHandler clientHandler = new HttpClientHandler();

                var client = new HttpClient(clientHandler);
                client.BaseAddress = new Uri(BaseAddress ?? "");
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("accept-language", "en");
                // Guid.Parse throws a FormatException when ClientId or DeviceId is empty or not a
                // GUID; the header then carries the GUID in its standard hyphenated text form.
                client.DefaultRequestHeaders.Add("ClientUID", $"{Guid.Parse(ClientId)}");
                client.DefaultRequestHeaders.Add("DeviceUID", $"{Guid.Parse(DeviceId)}");
                // A request running past 200 seconds ends in an exception that surfaces through
                // the outer catch.
                client.Timeout = TimeSpan.FromSeconds(200);

                StringContent data = new StringContent(JsonConvert.SerializeObject(InvoiceHeader), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(endPoint, data);
                // Any 2xx status lands here, so the body's own StatusCode and ReportingStatus
                // decide success rather than the HTTP status alone.
                if (response.IsSuccessStatusCode)
                {
                    EGSInvoiceZatcaResponse rspns = JsonConvert.DeserializeObject<EGSInvoiceZatcaResponse>(response.Content.ReadAsStringAsync().Result);
                    if (rspns != null)
                    {
                        // Both conditions must hold; otherwise the gateway's error and warning
                        // texts, joined by a newline, become the exception message.
                        if (rspns.StatusCode == 200 && rspns.ReportingStatus == "REPORTED")
                        {
                            // The folder sits under the application's base directory;
                            // SaveTicketResponse writes into it only for responses typed as
                            // general tax documents.
                            string FileSavingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZatcaDocuments", "Cleared", "Standard", "Invoice");
                            // The save result is ignored: reaching the next line means no
                            // exception was thrown, and true is returned.
                            SaveTicketResponse(ticket.Id, ticket.TicketNumber, rspns, FileSavingPath);
                            return true;
                        }
                        else { throw new Exception("Error: " + rspns.ErrorMessage + "\n" + "Warning: " + rspns.WarningMessage); }
                    }
                    else { throw new Exception("Invalid Response"); }
                }
                else if (response.StatusCode == HttpStatusCode.PartialContent)
                {
                    EGSInvoiceZatcaResponse rspns = JsonConvert.DeserializeObject<EGSInvoiceZatcaResponse>(response.Content.ReadAsStringAsync().Result);
                    if (rspns != null)
                    {
                        throw new Exception("Error: " + rspns.ErrorMessage + "\n" + "Warning: " + rspns.WarningMessage);
                    }
                    else { throw new Exception("Invalid Response"); }
                }
                else
                {
                    // For other statuses the raw response body becomes the exception message.
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex) { throw new Exception(ex.Message); }
        }

        /// <summary>
        /// Inserts a response row when none exists for the ticket and returns true; throws if a
        /// stored row is already successful; returns false when the response is null or an
        /// unsuccessful row exists, leaving that row unchanged.
        /// </summary>
        private bool SaveTicketResponse(int TicketId, int TicketNumber, EGSInvoiceZatcaResponse response, string FileSavingPath)
        {
            if (response != null)
            {
                ZatcaResponse zr = GetZatcaTicketResponse(TicketId);
                if (zr == null)
                {
                    try
                    {
                        // Null strings from the gateway are stored as empty strings, and
                        // TicketFullNumber is simply TicketNumber as text.
                        ZatcaResponse ZatcaResponse = new ZatcaResponse
                        {
                            TicketId = TicketId,
                            IsNullTicket = false,
                            IsSuccess = response.IsSuccess,
                            TicketNumber = TicketNumber,
                            TicketFullNumber = TicketNumber.ToString(),
                            ReportingStatus = response.ReportingStatus ?? string.Empty,
                            ErrorMessage = response.ErrorMessage ?? string.Empty,
                            WarningMessage = response.WarningMessage ?? string.Empty,
                            StatusCode = response.StatusCode,
                            ZatcaInvoiceUID = response.ZatcaInvoiceUID ?? string.Empty,
                            ZatcaInvoiceHash = response.ZatcaInvoiceHash ?? string.Empty,
                            ZatcaPIH = response.ZatcaPIH ?? string.Empty,
                            ZatcaSubmittedTime = response.ZatcaSubmittedTime,
                            ZatcaSellerName = response.ZatcaSellerName ?? string.Empty,
                            ZatcaSellerVAT = response.ZatcaSellerVAT ?? string.Empty,
                            ZatcaSellerAddress = response.ZatcaSellerAddress ?? string.Empty,
                            ZatcaValidationResult = response.ZatcaValidationResult ?? string.Empty
                        };
                        db.ZatcaResponseList.Add(ZatcaResponse);
                        // The row is committed before any file is written, so a failure while
                        // writing the file leaves the row stored and the exception propagates.
                        db.SaveChanges();

                        // The check uses the type echoed back in the response, not the type
                        // requested in the header.
                        if (response.ZatcaInvoiceType == ZatcaInvoiceTypeCode.GeneralTaxDocument)
                        {
                            // The response's path fields are overwritten with the local folder,
                            // and the folder is created if missing.
                            response.ClearedXMLFileNameShortPath = FileSavingPath;
                            if (!Directory.Exists(response.ClearedXMLFileNameShortPath))
                            {
                                Directory.CreateDirectory(response.ClearedXMLFileNameShortPath);
                            }
                            response.ClearedXMLFileNameFullPath = Path.Combine(response.ClearedXMLFileNameShortPath, response.ClearedXMLFileName);
                            // An earlier file of the same name is replaced, so the latest signed
                            // XML for that name is kept.
                            if (File.Exists(response.ClearedXMLFileNameFullPath))
                            {
                                File.Delete(response.ClearedXMLFileNameFullPath);
                            }
                            File.WriteAllText(response.ClearedXMLFileNameFullPath, response.SingedXML);
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }

                }
                else
                {
                    if (zr.IsSuccess)
                    {
                        throw new Exception("Response already saved");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first stored row for the ticket or null; a failing query also yields null,
        /// which SaveTicketResponse treats as no row and proceeds to insert.
        /// </summary>
        private ZatcaResponse GetZatcaTicketResponse(int TicketId)
        {
            try
            {
                sql = "SELECT * FROM TblZatcaResponse WHERE TicketId=@p0";
                return db.Database.SqlQuery<ZatcaResponse>(sql, TicketId).FirstOrDefault();
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Returns null when the ticket or the company settings are missing; throws on an unknown
        /// menu item, portion, tax template or payment mode, and on any item whose tax type is
        /// NoTax.
        /// </summary>
        private EGSInvoiceMas TicketToEGSInvoiceMas(Ticket pOSTicket)
        {
            if (pOSTicket == null) { return null; }
            if (Global.Settings.ThisCompany == null) { return null; }

            // A company without a TRN is sent with an empty seller tax id.
            string SellerTaxNo = Global.Settings.ThisCompany.TRN ?? "";

            // Tax templates and payment modes are loaded once per call and searched in memory,
            // while menu items and portions are queried once per order.
            List<TaxTemplate> taxTemplateList = db.TaxTemplatesList.ToList();
            if (taxTemplateList == null) { throw new Exception("Invalid Tax Templates!"); }

            List<PaymentMode> paymentModeList = db.PaymentModesList.ToList();
            if (paymentModeList == null) { throw new Exception("Invalid Payment Modes!"); }

            // The transaction time sent is clamped to no more than 23 hours in the past. For
            // example, a ticket dated 30 hours ago is sent as now minus 23 hours. The ticket itself
            // keeps its date.
            DateTime transactionDate = pOSTicket.TransactionDate;
            if ((DateTime.Now - transactionDate).TotalHours >= 23)
            {
                transactionDate = DateTime.Now.AddHours(-23);
            }

            // VchDateTime is the clamped local time converted to UTC, while the delivery dates
            // keep the local calendar day in invariant format; for example 01:30 local at UTC+3
            // becomes 22:30 UTC on the previous day, yet DeliveryDate shows the local day. The
            // customer is always a cash customer in SA with SAR amounts.
            EGSInvoiceMas zatcaTicket = new EGSInvoiceMas
            {
                TrId = pOSTicket.Id,
                VchNo = pOSTicket.VchNo,
                FullVchNo = pOSTicket.FullVchNo,
                VchDateTime = DateTime.SpecifyKind(transactionDate, DateTimeKind.Local).ToUniversalTime(),
                DeliveryDate = transactionDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Actual_DeliveryDate = transactionDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ClientId = 0,
                CustomerId = pOSTicket.ClientId.ToString(),
                CustomerRegistrationName = "Cash Customer",
                CustomerBuilding_Num = "",
                CustomerCity = "",
                CustomerSubDivision = "",
                CustomerCountry = "SA",
                CustomerPostalZone = "",
                CustomerTaxID = "",
                CustomerStreeName = "",
                CurCode = "SAR",
                TaxCurCode = "SAR",
                SellerTaxId = SellerTaxNo.Trim(),
                invoiceDtls = new List<EGSInvoiceDtl>()
            };

            if (pOSTicket.Orders != null)
            {
                // The flag is reset for every order from that order's tax template, so each line
                // carries its own template's inclusive or exclusive setting.
                bool ExcludeVat = true;
                foreach (Order ord in pOSTicket.Orders)
                {
                    var mi = db.menuItemsList.FirstOrDefault(x => x.Id == ord.MenuItemId);
                    if (mi == null) { throw new Exception("Invalid Menu Item!"); }

                    var mip = db.menuItemPortionsList.FirstOrDefault(x => x.Id == ord.MenuItemPortionId);
                    if (mip == null) { throw new Exception("Invalid Menu Item Portion!"); }

                    // A portion named "Normal" adds nothing to the name; "Tea" with portion
                    // "Large" becomes "Tea Large". An empty portion name is rejected after the
                    // name is built.
                    string ItemName = mi.ItemName + (mip.PortionName == "Normal" ? "" : " " + mip.PortionName);
                    if (String.IsNullOrEmpty(mip.PortionName)) { throw new Exception("Invalid Item Name!"); }

                    TaxTemplate tax = taxTemplateList.FirstOrDefault(x => x.Id == mi.TaxTemplateId);
                    if (tax == null) { throw new Exception("Invalid Tax Template"); }

                    // A single NoTax item stops the whole ticket; Exclusive sets ExcludeVat to
                    // true and every other tax type sets it to false.
                    if (tax.TaxType == enTaxType.NoTax) { throw new Exception("Zero Tax Invoice is not supported"); }
                    if (tax.TaxType == enTaxType.Exclusive) { ExcludeVat = true; } else { ExcludeVat = false; }

                    // all orders of the ticket cancelled
                    if (pOSTicket.Orders.Count == pOSTicket.Orders.Where(x => x.OrderSubStates == enOrderSubState.Void).Count())
                    {
                        // When every order is void, each order is still sent with price 0,
                        // discount 0 and reason "Cancelled"; the all-void test is repeated per
                        // order but gives the same answer each time.
                        zatcaTicket.invoiceDtls.Add(new EGSInvoiceDtl
                        {
                            TrId = ord.TicketId,
                            ItemName = ItemName,
                            Qty = ord.Quantity,
                            Price = 0,
                            Discount = 0,
                            TaxRate = tax.TaxRate,
                            ExcludeVat = ExcludeVat,
                            DiscountReason = "Cancelled"
                        });
                    }
                    else if (ord.OrderSubStates == enOrderSubState.Normal && ord.AmountAfterDiscount > 0)
                    {
                        // Otherwise only Normal orders with a positive discounted amount are sent,
                        // so void and zero-amount orders are dropped; the unit price is
                        // AmountAfterDiscount divided by Quantity, so 30 over 3 gives 10.
                        zatcaTicket.invoiceDtls.Add(new EGSInvoiceDtl
                        {
                            TrId = ord.TicketId,
                            ItemName = ItemName,
                            Qty = ord.Quantity,
                            Price = ord.AmountAfterDiscount / ord.Quantity,
                            Discount = 0,
                            TaxRate = tax.TaxRate,
                            ExcludeVat = ExcludeVat
                        });
                    }
                }
            }

            if (pOSTicket.Payments != null)
            {
                // With exactly one payment its mode sets the header PaymentCode, where Cash maps
                // to InCash and any other mode to BankCard; zero payments fall to the else branch
                // and are flagged as multiple with an empty list.
                if (pOSTicket.Payments.Count == 1)
                {
                    //For payment of > 1 make HasMultiplePayments = true and also
                    //pass each Payment to EGSInvoicePayment
                    zatcaTicket.HasMultiplePayments = false;

                    Payment pmt = pOSTicket.Payments.FirstOrDefault();
                    PaymentMode pm = paymentModeList.FirstOrDefault(x => x.Id == pmt.PaymentModeId);
                    if (pm == null) { throw new Exception($"Invalid Payment mode of ticket Id: {pOSTicket.Id}"); }

                    if (pm.paymentModeType == enPaymentModeType.Cash)
                    {
                        zatcaTicket.PaymentCode = ZatcaPaymentCode.InCash;
                    }
                    else
                    {
                        zatcaTicket.PaymentCode = ZatcaPaymentCode.BankCard;
                    }
                }
                else
                {
                    zatcaTicket.HasMultiplePayments = true;
                }

                // Every payment, including a single one, is also listed here with the same
                // Cash-or-BankCard mapping.
                zatcaTicket.invoicePayments = new List<EGSInvoicePayment>();
                foreach (Payment pmt in pOSTicket.Payments)
                {
                    PaymentMode pm = paymentModeList.FirstOrDefault(x => x.Id == pmt.PaymentModeId);
                    if (pm == null) { throw new Exception($"Invalid Payment mode of ticket " + pOSTicket.TicketFullNumber); }

                    if (pm.paymentModeType == enPaymentModeType.Cash)
                    {
                        zatcaTicket.invoicePayments.Add(new EGSInvoicePayment
                        {
                            Amount = pmt.Amount,
                            PaymentCode = ZatcaPaymentCode.InCash
                        });
                    }
                    else
                    {
                        zatcaTicket.invoicePayments.Add(new EGSInvoicePayment
                        {
                            Amount = pmt.Amount,
                            PaymentCode = ZatcaPaymentCode.BankCard
                        });
                    }
                }
            }
            // When Payments is null, invoicePayments is left unset and HasMultiplePayments keeps
            // its default.
            return zatcaTicket;
        }
    }
}
