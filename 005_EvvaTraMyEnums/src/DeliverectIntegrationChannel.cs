/*
 * Channel codes with fixed, sparse numbers, so a member must be matched by its value and not by
 * its place; CURBSIDENINJA (10044) sits after larger codes.
 */
namespace EvvaTra.MyEnums
{
    public enum DeliverectIntegrationChannel
    {
        TEST = 1,
        UBER_EATS = 7,
        TAKE_AWAY = 8,
        DOORDASH = 12,
        ZOMATO = 14,
        TALABAT = 20,
        JAHEZ = 24,
        CAREEM = 34,
        HUNGER_STATION = 40,
        TO_YOU = 46,
        KEETA = 53,
        NOON_FOOD   = 10070,
        EMENU_NOW   = 10160,
        CHEFZ       = 10167,
        SHGARDI     = 10242,
        MRSOOL = 10245,
        NINJANEW = 10309,
        CURBSIDENINJA = 10044,
        TKYR = 10209,
        FOODNINJAS  = 10280,
        /// <summary>
        /// NINJA1 has the same value as NINJANEW (10309), so the number alone cannot tell the two
        /// apart.
        /// </summary>
        NINJA1 =10309,
    }
}
