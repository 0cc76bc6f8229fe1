/*
 * Request bodies for Jahez actions: showing or hiding a branch, showing or hiding a product with
 * some branches excluded, and setting an order's status with a reason.
 */
namespace EvvaTra.Domain.Models.Jahez.Actions
{
    public class JahezBranchVisibility
    {
        public bool is_visible { get; set; }
        public string branch_id { get; set; }
    }

    public class JahezProductVisibility
    {
        /// <summary>
        /// is_visible is an int here, unlike the bool in JahezBranchVisibility, so it serializes as
        /// a number.
        /// </summary>
        public int is_visible { get; set; }
        public string[] exclude_branches { get; set; }
    }

    public class JahezOrderState
    {
        public string jahezOrderId { get; set; }
        public string status { get; set; }
        public string reason { get; set; }
    }
}
