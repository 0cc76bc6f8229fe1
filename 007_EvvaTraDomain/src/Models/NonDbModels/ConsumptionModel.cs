/*
 * Carries, outside the database, one ingredient's consumed quantity in its base unit together with
 * a single-quantity cost.
 */
namespace EvvaTra.Domain.Models.NonDbModels
{
    public class ConsumptionModel
    {
        public int IngredientItemId { get; set; }
        public int BaseUnitId { get; set; }
        public double BaseUnitQty { get; set; }
        public double SingleQtyCost { get; set; }
    }
}
