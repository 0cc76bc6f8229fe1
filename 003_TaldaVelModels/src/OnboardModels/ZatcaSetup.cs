/*
 * Carries the settings for registering one company and device: organisation details, identifiers,
 * CSR, keys and secret with validity dates, application details, phase, integration mode, invoice
 * type and device key.
 */
using System;
using static TaldaVel.Models.Common.Enums;

namespace TaldaVel.Models.OnboardModels
{
    public class ZatcaSetup
    {
        public int CompanyId { get; set; }
        public string OrgName { get; set; }
        public string OrgLocation { get; set; }
        public string BrLocation { get; set; }
        public string Industry { get; set; }
        public string VatRegNo { get; set; }
        public Guid FenrezoClientUID { get; set; }
        public Guid SyvovoDeviceUID { get; set; }
        public string ComputerUniqueId { get; set; }
        public string Csr { get; set; }
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        public string Secret { get; set; }
        /// <summary>
        /// Unlike the Client dates, these are not nullable and hold DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime CsrStartDate { get; set; }
        public DateTime CsrExpiryDate { get; set; }
        public string App { get; set; }
        public string AppVer { get; set; }
        public string AppName { get; set; }
        public ZatcaPhase zatcaPhase { get; set; }
        public ZatcaIntegrationMode Mode { get; set; }
        public string InvoiceType { get; set; }
        public string DeviceKey { get; set; }
    }
}
