/*
 * Checks the TaldaVel model helpers: how warning lists become text, which letter each tax type
 * maps to, and when a certificate expiry date counts as valid, including empty, null and undefined
 * input.
 */
using System;
using System.Collections.Generic;
using TaldaVel.Models.Common;
using TaldaVel.Models.DatabaseModels;
using TaldaVel.Models.GatewayModels;
using Xunit;
using static TaldaVel.Models.Common.Enums;

namespace CalmeVia.Tests
{
    public class TaldaVelModelsTests
    {
        [Fact]
        public void WarningsJoinAsCodeAndMessage()
        {
            var warnings = new List<WarningModel> { new WarningModel { Code = "A", Message = "x" }, new WarningModel { Code = "B", Message = "y" } };
            // Two entries join as "Code : Message" pairs separated by "&", with no trailing
            // separator.
            Assert.Equal("A : x&B : y", warnings.ToWarnings());
            // ToWarning builds the same pairs but puts Environment.NewLine between them.
            Assert.Equal("A : x" + Environment.NewLine + "B : y", warnings.ToWarning());
            Assert.Equal("", new List<WarningModel>().ToWarnings());
            // A null list throws instead of yielding an empty string.
            Assert.Throws<ArgumentNullException>(() => ((List<WarningModel>)null).ToWarnings());
        }

        [Fact]
        public void TaxTypeGivesItsCategoryLetter()
        {
            Assert.Equal("S", ZatcaTaxType.ValueAddedTax.GetStringValue());
            Assert.Equal("O", ZatcaTaxType.NotSubjectToVAT.GetStringValue());
            // Phase1 yields null, while the undefined value 9 throws ArgumentNullException.
            Assert.Null(ZatcaPhase.Phase1.GetStringValue());
            Assert.Throws<ArgumentNullException>(() => ((ZatcaTaxType)9).GetStringValue());
        }

        [Fact]
        public void CertificateIsValidOnlyBeforeAKnownExpiry()
        {
            // Without an expiry date the certificate is invalid; a date a day behind or ahead of
            // now decides the rest.
            Assert.False(new Client().IsCSRValid);
            Assert.False(new Client { CsrExpiryDate = DateTime.Now.AddDays(-1) }.IsCSRValid);
            Assert.True(new Client { CsrExpiryDate = DateTime.Now.AddDays(1) }.IsCSRValid);
            // ClientDevice keeps the same rule through HasValidProductionCSR.
            Assert.False(new ClientDevice().HasValidProductionCSR);
            Assert.False(new ClientDevice { CsrExpiryDate = DateTime.Now.AddDays(-1) }.HasValidProductionCSR);
            Assert.True(new ClientDevice { CsrExpiryDate = DateTime.Now.AddDays(1) }.HasValidProductionCSR);
        }
    }
}
