/*
 * Describes one client device: its identity, seller address, integration mode, organization
 * details, and two separate sets of certificate material, one for production and one for
 * simulation, each with its own validity window. Key, secret and certificate fields are left out
 * of System.Text.Json output, and the Has... boolean flags stay visible in their place. These
 * flags are stored values that are not computed from the hidden fields, so whoever sets a hidden
 * field must update its flag too. The two validity properties are the only computed members, and
 * they are evaluated from the expiry dates each time they are read.
 */
using System;
using System.Text.Json.Serialization;
using static TaldaVel.Models.Common.Enums;

namespace TaldaVel.Models.DatabaseModels
{
    public class ClientDevice
    {
        public Guid DeviceUID { get; set; }
        public string? ComputerUniqueId { get; set; }
        public int ClientId { get; set; }
        public string? DeviceName { get; set; }

        public string? Street { get; set; } //=cbl.RoadName
        public string? BuildingNumber { get; set; } //=cbl.BuildingNumber
        public string? PlotIdentification { get; set; } //=cbl.PlotIdentification
        public string? CityName { get; set; } //=cbl.CityName
        public string? PostalZone { get; set; } //=cbl.PostalCode
        public string? CitySubDivisionName { get; set; } //=cbl.CitySubDivisionName
        public string? CountryIdentificationCode { get; set; } //=cbl.CountryIdentificationCode

        public ZatcaIntegrationMode IntegrationMode { get; set; }

        /// <summary>
        /// The hash is never written to JSON, so clients can only learn whether a key exists
        /// through HasApiKey.
        /// </summary>
        [JsonIgnore]
        public string? ApiKeyHash { get; set; }

        public bool HasApiKey { get; set; }

        // Entered from customer account and to be used for fixed values

        public string? OrganizationIdentifier { get; set; } //= csr.Csr_SerialNumberValue //tax-id
        public string? OrganizationName { get; set; } //=csr.Csr_OrganizationName
        public string? OrganizationUnitName { get; set; } //=csr.Csr_OrganizationUnitName
        public string? LocationAddress { get; set; } //=csr.Csr_LocationAddress
        public string? IndustryBusinessCategory { get; set; } //=csr.Csr_IndustryBusinessCategory

        /// <summary>
        /// These four hidden fields hold the production credentials; the Simulation-suffixed fields
        /// further down hold the matching set for the simulation environment.
        /// </summary>
        [JsonIgnore]
        public string? Csr { get; set; }           //=     csr.Csr_Certificate [in B64 format]
        [JsonIgnore]
        public string? PrivateKey { get; set; }    //=      csr.Csr_PrivateKey [in B64 format]
        [JsonIgnore]
        public string? PublicKey { get; set; }     //=     csr.Csr_PublicKey [in B64 format]
        [JsonIgnore]
        public string? Secret { get; set; }        //=     csr.Secret
        public bool HasProductionCsid { get; set; }

        public DateTime? CsrStartDate { get; set; }
        public DateTime? CsrExpiryDate { get; set; }
        /// <summary>
        /// True only when an expiry date is set and is later than the current local time; a null
        /// expiry gives false, and the result turns false once the clock passes the expiry.
        /// </summary>
        public bool HasValidProductionCSR => CsrExpiryDate is DateTime expiry && expiry > DateTime.Now;


        [JsonIgnore]
        public string? CsrSimulation { get; set; }           //=     csr.Csr_Certificate [in B64 format]
        [JsonIgnore]
        public string? PrivateKeySimulation { get; set; }    //=      csr.Csr_PrivateKey [in B64 format]
        [JsonIgnore]
        public string? PublicKeySimulation { get; set; }     //=     csr.Csr_PublicKey [in B64 format]
        [JsonIgnore]
        public string? SecretSimulation { get; set; }        //=     csr.Secret

        public bool HasSimulationCsid { get; set; }

        public DateTime? CsrStartDateSimulation { get; set; }
        public DateTime? CsrExpiryDateSimulation { get; set; }
        /// <summary>
        /// Applies the same check as the production property, but to the simulation expiry date.
        /// </summary>
        public bool HasValidSimulationSCR => CsrExpiryDateSimulation is DateTime expiry && expiry > DateTime.Now;



        /// <summary>
        /// These initial values stay in place unless a value, including an explicit null, is
        /// assigned.
        /// </summary>
        public string? CommonName { get; set; } = "Fenrezo";
        public string? SerialNumber { get; set; } = "1-Fiscal|2-7|3-1231456540";
        public string? CountryName { get; set; } = "SA"; //Country of invoice
        public string? InvoiceType { get; set; } = "1100";
    }
}
