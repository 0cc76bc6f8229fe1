/*
 * Holds a dated availability flag for a platform product, identified by Guid and PLU, for each
 * branch. BranchId carries no foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    [Table("TblDBJAhezProductAvailability")]
    public class DBJahezProductAvailability
    {
        [Key]
        public int Id { get; set; }
        public int BranchId { get; set; }
        public Guid JahezId { get; set; }
        public string PLU { get; set; }
        public DateTime Date { get; set; }
        public bool IsAvailable { get; set; }
    }
}
