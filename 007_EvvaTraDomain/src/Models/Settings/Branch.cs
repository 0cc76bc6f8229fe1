/*
 * Maps a branch row that has a numeric Code separate from its key, plus the Employee and ApiOrder
 * rows linked to it.
 */
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Ticket;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblBranchs")]
    public class Branch
    {
        #region Constructor
        /// <summary>
        /// Starts both collections as empty sets, so code can add to them on a new Branch without a
        /// null check.
        /// </summary>
        public Branch()
        {
            Employees = new HashSet<Employee>();
            ApiOrders = new HashSet<ApiOrder>();
        }
        #endregion
        [Key]
        public int Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }

        public virtual ICollection<Employee> Employees { get; set; }
        public virtual ICollection<ApiOrder> ApiOrders { get; set; }
    }
}
