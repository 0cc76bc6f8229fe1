/*
 * Represents one stored client: identity and validity dates, address and organisation details, and
 * two parallel sets of CSR, key and secret data, the second suffixed Simulation, each with its own
 * start and expiry dates and validity check. It also carries defaults for CommonName,
 * SerialNumber, CountryName and InvoiceType, plus the client's device list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TaldaVel.Models.DatabaseModels
{
    public class Client
    {
        public int Id { get; set; }
        public Guid UID { get; set; }
        public string Name { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Code { get; set; }
        public string Street { get; set; }
        public string BuildingNumber { get; set; }
        public string PlotIdentification { get; set; }
        public string CityName { get; set; }
        public string PostalZone { get; set; }
        public string CitySubDivisionName { get; set; }
        public string CountryIdentificationCode { get; set; }
        public string OrganizationCRN { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationUnitName { get; set; }
        public string LocationAddress { get; set; }

        public string IndustryBusinessCategory { get; set; }
        /// <summary>
        /// The keys, CSRs and secrets are marked JsonIgnore, so System.Text.Json neither writes nor
        /// reads them.
        /// </summary>
        [JsonIgnore]
        public string Csr { get; set; }
        [JsonIgnore]
        public string PrivateKey { get; set; }
        [JsonIgnore]
        public string PublicKey { get; set; }
        [JsonIgnore]
        public string Secret { get; set; }
        public DateTime? CsrStartDate { get; set; }
        public DateTime? CsrExpiryDate { get; set; }
        /// <summary>
        /// Recomputed on every read against local time; a null CsrExpiryDate compares false, so a
        /// client with no expiry date counts as invalid.
        /// </summary>
        public bool IsCSRValid => CsrExpiryDate > DateTime.Now;
        [JsonIgnore]
        public string CsrSimulation { get; set; }
        [JsonIgnore]
        public string PrivateKeySimulation { get; set; }
        [JsonIgnore]
        public string PublicKeySimulation { get; set; }
        [JsonIgnore]
        public string SecretSimulation { get; set; }
        public DateTime? CsrStartDateSimulation { get; set; }
        public DateTime? CsrExpiryDateSimulation { get; set; }
        /// <summary>
        /// Same rule as IsCSRValid, applied to the Simulation expiry date.
        /// </summary>
        public bool IsValidSimulation => CsrExpiryDateSimulation > DateTime.Now;

        public string CommonName { get; set; } = "Fenrezo";
        /// <summary>
        /// Evaluated per instance, so each new Client gets a fresh random GUID in its serial number
        /// unless the property is set afterwards.
        /// </summary>
        public string SerialNumber { get; set; } = $"1-Fiscal|2-9|{Guid.NewGuid()}";
        public string CountryName { get; set; } = "SA";
        public string InvoiceType { get; set; } = "1100";
        /// <summary>
        /// Starts null, not as an empty list.
        /// </summary>
        public List<ClientDevice> Devices { get; set; }
    }
}
