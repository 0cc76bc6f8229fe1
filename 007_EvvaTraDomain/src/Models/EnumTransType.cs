namespace EvvaTra.Domain.Models
{
    /// <summary>
    /// Inventory voucher types the domain writes itself; the numbers are TransTypeId values
    /// stored in TblTranMas.
    /// </summary>
    public enum EnumTransType
    {
        MenuItemConsumption = 12
    }
}
