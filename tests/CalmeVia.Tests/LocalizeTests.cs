/*
 * Checks Localize against the static LanguageBuffer.TransilatorList: English text matches ignoring
 * case and surrounding spaces, unmatched text comes back as given, and the shared list is reset
 * afterwards.
 */
using System.Collections.Generic;
using EvvaTra.Localize;
using Xunit;

namespace CalmeVia.Tests
{
    public class LocalizeTests
    {
        [Fact]
        public void TranslatesByEnglishTextIgnoringCaseAndSpaces()
        {
            // Both entries match "pay now" once normalised, and the expected result shows the
            // first one wins.
            LanguageBuffer.TransilatorList = new List<Transilator>
            {
                new Transilator { English = "Pay Now", Local = "ادفع الآن" },
                new Transilator { English = "pay now", Local = "second" },
            };
            try
            {
                var localize = new Localize("none.json");
                Assert.Equal("ادفع الآن", localize.transilate("  PAY NOW "));
                Assert.Equal("Cancel", localize.transilate("Cancel"));
                Assert.Equal("Pay Now", localize.transilate("Pay Now", false));
            }
            finally
            {
                LanguageBuffer.TransilatorList = null;
            }
        }
    }
}
