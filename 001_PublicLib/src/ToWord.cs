/*
 * Turns one decimal amount into words in two languages. The constructor rounds the amount and
 * splits it once into whole units and sub-units. ConvertToArabic and ConvertToEnglish each build a
 * unit part and a sub-unit part from those two fields and join them. Arabic counts go through
 * ArabicCount, which picks the noun form and calls Arabic for the digits; Arabic calls back into
 * ArabicCount for each thousand, million or billion. English recurses on itself the same way.
 */
using System;
using System.Collections.Generic;

namespace Public_Lib
{
    /// <summary>
    /// Writes an amount in words, in Arabic or in English, with the currency's unit and sub-unit
    /// names, as a cheque needs it. The amount is rounded to the sub-unit's decimal places.
    /// </summary>
    public class ToWord
    {
        private readonly CurrencyInfo currency;
        private readonly long units;
        private readonly long subUnits;

        private static readonly string[] ArUnitsM = { "", "واحد", "اثنان", "ثلاثة", "أربعة", "خمسة", "ستة", "سبعة", "ثمانية", "تسعة", "عشرة" };
        private static readonly string[] ArUnitsF = { "", "واحدة", "اثنتان", "ثلاث", "أربع", "خمس", "ست", "سبع", "ثماني", "تسع", "عشر" };
        private static readonly string[] ArTens = { "", "", "عشرون", "ثلاثون", "أربعون", "خمسون", "ستون", "سبعون", "ثمانون", "تسعون" };
        private static readonly string[] ArHundreds = { "", "مائة", "مائتان", "ثلاثمائة", "أربعمائة", "خمسمائة", "ستمائة", "سبعمائة", "ثمانمائة", "تسعمائة" };
        /// <summary>
        /// Scale names in the same four-form order as CurrencyInfo.ArabicUnit, so ArabicCount can
        /// pick from them as it does from the currency's nouns.
        /// </summary>
        private static readonly string[] ArThousand = { "ألف", "ألفان", "آلاف", "ألفاً" };
        private static readonly string[] ArMillion = { "مليون", "مليونان", "ملايين", "مليوناً" };
        private static readonly string[] ArBillion = { "مليار", "ملياران", "مليارات", "ملياراً" };

        private static readonly string[] EnOnes = { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
            "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
        private static readonly string[] EnTens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

        public ToWord(decimal number, CurrencyInfo currency)
        {
            this.currency = currency;
            // Rounds away from zero: 12.345 at 2 places becomes 12.35, which gives 12 units and 35
            // sub-units.
            decimal rounded = Math.Round(number, currency.SubUnitDigits, MidpointRounding.AwayFromZero);
            units = (long)Math.Truncate(rounded);
            // The fraction is scaled by 10 to the power of the sub-unit digits: 0.35 times 100
            // gives 35.
            subUnits = (long)((rounded - units) * (decimal)Math.Pow(10, currency.SubUnitDigits));
        }

        public string ConvertToArabic()
        {
            var parts = new List<string>();
            // The unit part is skipped only when there are sub-units but no whole units. So 0
            // reads as zero riyal, and 0.50 reads as the sub-units alone.
            if (units > 0 || subUnits == 0)
                parts.Add(units == 0 ? "صفر " + currency.ArabicUnit[0] : ArabicCount(units, currency.ArabicUnit, currency.ArabicUnitFeminine));
            if (subUnits > 0)
                parts.Add(ArabicCount(subUnits, currency.ArabicSubUnit, currency.ArabicSubUnitFeminine));
            // The conjunction is joined onto the next part with no space after it.
            return "فقط " + string.Join(" و", parts) + " لا غير";
        }

        public string ConvertToEnglish()
        {
            var parts = new List<string>();
            // Only a count of exactly one takes the singular name; zero takes the plural.
            if (units > 0 || subUnits == 0)
                parts.Add((units == 0 ? "Zero" : English(units)) + " " + (units == 1 ? currency.EnglishUnit : currency.EnglishUnits));
            if (subUnits > 0)
                parts.Add(English(subUnits) + " " + (subUnits == 1 ? currency.EnglishSubUnit : currency.EnglishSubUnits));
            return string.Join(" and ", parts) + " Only";
        }

        /// <summary>
        /// A number with the noun it counts: one and two are the noun alone (singular, dual); then
        /// the noun follows in the plural for 3-10, in the singular accusative for 11-99, and in
        /// the singular after an exact hundred or thousand, where a dual number loses its final
        /// nun and an accusative one its tanween (مائتا ريال، أحد عشر ألف ريال).
        /// </summary>
        private static string ArabicCount(long n, string[] noun, bool feminine)
        {
            if (n == 1)
                return noun[0];
            if (n == 2)
                return noun[1];
            string words = Arabic(n, feminine);
            // The noun form follows the last two digits, so 105 counts like 5 and 111 counts like
            // 11.
            long rest = n % 100;
            // For example, 200 gives مائتان, which loses its last letter, and 11000 ends in ألفاً,
            // which loses its last two.
            if (rest == 0 && words.EndsWith("ان", StringComparison.Ordinal))
                words = words.Substring(0, words.Length - 1);
            else if (rest == 0 && words.EndsWith("اً", StringComparison.Ordinal))
                words = words.Substring(0, words.Length - 2);
            // A rest of 0 (an exact hundred or thousand), 1 or 2 keeps the plain singular.
            return words + " " + (rest < 3 ? noun[0] : rest <= 10 ? noun[2] : noun[3]);
        }

        private static string Arabic(long n, bool feminine)
        {
            if (n >= 1000)
            {
                // The largest scale not above n is counted with masculine digits, and the
                // remainder is recursed with the caller's gender: 2500 gives ألفان, then وخمسمائة.
                long size = n >= 1000000000 ? 1000000000 : n >= 1000000 ? 1000000 : 1000;
                string[] scale = size == 1000000000 ? ArBillion : size == 1000000 ? ArMillion : ArThousand;
                string head = ArabicCount(n / size, scale, false);
                return n % size == 0 ? head : head + " و" + Arabic(n % size, feminine);
            }
            var parts = new List<string>();
            if (n >= 100)
                parts.Add(ArHundreds[n / 100]);
            int r = (int)(n % 100);
            string[] ones = feminine ? ArUnitsF : ArUnitsM;
            if (r > 0 && r <= 10)
                parts.Add(ones[r]);
            else if (r > 10 && r < 20)
                parts.Add((r == 11 ? (feminine ? "إحدى" : "أحد") : r == 12 ? (feminine ? "اثنتا" : "اثنا") : ones[r - 10]) + (feminine ? " عشرة" : " عشر"));
            else if (r >= 20)
                parts.Add((r % 10 == 0 ? "" : ones[r % 10] + " و") + ArTens[r / 10]);
            return string.Join(" و", parts);
        }

        private static string English(long n)
        {
            if (n >= 1000)
            {
                // 1,250,000 gives One Million, then Two Hundred Fifty Thousand. A count above 999
                // of the largest scale recurses, so 5,000,000,000,000 reads Five Thousand Billion.
                long size = n >= 1000000000 ? 1000000000 : n >= 1000000 ? 1000000 : 1000;
                string name = size == 1000000000 ? " Billion" : size == 1000000 ? " Million" : " Thousand";
                return English(n / size) + name + (n % size == 0 ? "" : " " + English(n % size));
            }
            if (n >= 100)
                return EnOnes[n / 100] + " Hundred" + (n % 100 == 0 ? "" : " " + English(n % 100));
            // 45 gives Forty-Five; 40 gives Forty.
            if (n >= 20)
                return EnTens[n / 10] + (n % 10 == 0 ? "" : "-" + EnOnes[n % 10]);
            // Below 20 the word comes straight from the table. 0 would give an empty string, but
            // every caller skips zero parts, so it is never asked for.
            return EnOnes[n];
        }
    }
}
