namespace Public_Lib
{
    /// <summary>
    /// Names of a currency and of its sub-unit, as ToWord writes them in words.
    /// </summary>
    public class CurrencyInfo
    {
        public enum Currencies
        {
            SaudiArabia
        }

        public Currencies Currency { get; }

        /// <summary>
        /// Arabic forms, in this order: one, two (dual), three to ten (plural), eleven and up
        /// (singular accusative). The plain singular also follows hundreds and thousands.
        /// </summary>
        public string[] ArabicUnit { get; }
        public string[] ArabicSubUnit { get; }
        public bool ArabicUnitFeminine { get; }
        public bool ArabicSubUnitFeminine { get; }

        public string EnglishUnit { get; }
        public string EnglishUnits { get; }
        public string EnglishSubUnit { get; }
        public string EnglishSubUnits { get; }

        /// <summary>
        /// Decimal places of the sub-unit: 2 means 100 sub-units to the unit.
        /// </summary>
        public int SubUnitDigits { get; }

        public CurrencyInfo(Currencies currency)
        {
            Currency = currency;
            // Saudi riyal (masculine) and halala (feminine).
            ArabicUnit = new[] { "ريال سعودي", "ريالان سعوديان", "ريالات سعودية", "ريالاً سعودياً" };
            ArabicSubUnit = new[] { "هللة", "هللتان", "هللات", "هللةً" };
            ArabicUnitFeminine = false;
            ArabicSubUnitFeminine = true;
            EnglishUnit = "Saudi Riyal";
            EnglishUnits = "Saudi Riyals";
            EnglishSubUnit = "Halala";
            EnglishSubUnits = "Halalas";
            SubUnitDigits = 2;
        }
    }
}
