/*
 * Promotion kinds numbered 1 to 6, with None at zero as the default.
 */
namespace EvvaTra.MyEnums
{
    public enum enPromotionType
    {
        None = 0,
        BxGx = 1,
        Combo = 2,
        QuickCombo = 3,
        Coupens = 4,
        NewPrice = 5,
        TicketReduction = 6
    }
}
