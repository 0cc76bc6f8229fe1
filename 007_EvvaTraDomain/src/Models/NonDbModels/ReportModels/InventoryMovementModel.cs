/*
 * Holds one inventory item's stock movement for a report, and derives from it the total in, the
 * total out, an expected balance and its gap to Close.
 */
namespace EvvaTra.Domain.Models.NonDbModels.ReportModels
{
    public class InventoryMovementModel
    {
        public int InventoryItemId { get; set; }
        public string InventoryItemName { get; set; }

        public string InventoryItemCode { get; set; }

        public string BaseUnitName { get; set; }
        public double Open { get; set; }

        public double TrIn { get; set; }

        public double Purchase { get; set; }

        public double Receive { get; set; }

        public double TrOut { get; set; }

        public double Waste { get; set; }

        public double Usage { get; set; }

        public double Cons { get; set; }

        public double Close { get; set; }



        public double TotalIn
        {
            get { return TrIn + Purchase + Receive; }
        }

        public double TotalOut
        {
            get { return TrOut + Waste + Usage; }
        }

        /// <summary>
        /// Cons is subtracted together with TotalOut but is not part of it. Example: Open 10, in 5,
        /// out 3 and Cons 2 give 10.
        /// </summary>
        public double SystemBalance
        {
            get { return Open+TotalIn - (TotalOut+Cons); }
        }

        public double Difference
        {
            // Positive when Close is above SystemBalance; for example, Close 9 against a balance
            // of 10 gives -1.
            get { return Close- SystemBalance; }
        }

    }

}
