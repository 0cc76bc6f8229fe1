/*
 * Checks helpers from Public_Lib: the short PIN cipher's round trip and its handling of odd input,
 * ToWord's Arabic and English spelling of Saudi amounts (also reached through PrintCheque's amount
 * placeholder), and Class_DateTime's fixed formats under a culture whose default calendar is not
 * Gregorian.
 */
using System;
using System.Globalization;
using System.Linq;
using Public_Lib;
using Xunit;

namespace CalmeVia.Tests
{
    public class PublicLibTests
    {
        private readonly Class_StringCipher cipher = new Class_StringCipher();

        [Fact]
        public void PinCipherRoundTripsAndRepairsSpaces()
        {
            string stored = cipher.EncryptShort("1234");
            Assert.NotEqual("1234", stored);
            Assert.Equal("1234", cipher.DecryptShort(stored));
            // A '+' read back as a space is put back.
            string withPlus = Enumerable.Range(1000, 500).Select(i => cipher.EncryptShort(i.ToString())).First(c => c.Contains('+'));
            Assert.Equal(cipher.DecryptShort(withPlus), cipher.DecryptShort(withPlus.Replace('+', ' ')));
        }

        [Fact]
        public void PinCipherGivesEmptyForNothingAndRefusesNonBase64()
        {
            Assert.Equal("", cipher.DecryptShort(null));
            Assert.Equal("", cipher.DecryptShort(""));
            // Null or empty input gives an empty string, but text that is not Base64 throws
            // FormatException instead of coming back empty.
            Assert.Throws<FormatException>(() => cipher.DecryptShort("not*base64"));
        }

        [Theory]
        [InlineData(1, "فقط ريال سعودي لا غير")]
        [InlineData(2, "فقط ريالان سعوديان لا غير")]
        [InlineData(3, "فقط ثلاثة ريالات سعودية لا غير")]
        [InlineData(11, "فقط أحد عشر ريالاً سعودياً لا غير")]
        [InlineData(25, "فقط خمسة وعشرون ريالاً سعودياً لا غير")]
        [InlineData(200, "فقط مائتا ريال سعودي لا غير")]
        [InlineData(2000, "فقط ألفا ريال سعودي لا غير")]
        [InlineData(13000, "فقط ثلاثة عشر ألف ريال سعودي لا غير")]
        [InlineData(5013000, "فقط خمسة ملايين وثلاثة عشر ألف ريال سعودي لا غير")]
        [InlineData(12.5, "فقط اثنا عشر ريالاً سعودياً وخمسون هللةً لا غير")]
        [InlineData(0.02, "فقط هللتان لا غير")]
        [InlineData(3.13, "فقط ثلاثة ريالات سعودية وثلاث عشرة هللةً لا غير")]
        public void AmountInArabicWordsAgreesWithTheNumber(double amount, string words)
        {
            // Attribute arguments cannot be decimal, so amounts arrive as double and are cast. The
            // expected words change form with the count, as the 1, 2, 3 and 11 rows show, and 0.02
            // has no riyal part at all.
            Assert.Equal(words, new ToWord((decimal)amount, new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia)).ConvertToArabic());
        }

        [Fact]
        public void AmountInEnglishWords()
        {
            var sar = new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia);
            Assert.Equal("One Saudi Riyal Only", new ToWord(1m, sar).ConvertToEnglish());
            // 0.005 riyal is half a halala and is spelled as One Halala, so half a halala rounds
            // up here; hundreds and thousands get no "and".
            Assert.Equal("Two Million Three Hundred Four Thousand Twenty-One Saudi Riyals and One Halala Only",
                new ToWord(2304021.005m, sar).ConvertToEnglish());
            // The cheque fills its amount fields through ToWord; a fresh cheque holds 0.
            Assert.Equal("Zero Saudi Riyals Only", new PrintCheque().FormatChqTexts("$AMOUNT_WORDS_EN"));
        }

        [Fact]
        public void SqlDatesStayGregorianUnderASaudiCulture()
        {
            var before = CultureInfo.CurrentCulture;
            try
            {
                // ar-SA formats dates in the Um Al Qura calendar by default, so culture-driven
                // formatting would give a Hijri year; the expected strings show these methods stay
                // Gregorian with English month names.
                CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
                var dates = new Class_DateTime();
                var d = new DateTime(2024, 5, 6, 13, 4, 5, 60);
                Assert.Equal("2024-05-06", dates.SqlDate(d));
                Assert.Equal("2024-05-06 13:04:05.060", dates.SqlDateTime(d));
                Assert.Equal("06-May-2024", dates.Date_DDMMMYYYY(d));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }
    }
}
