using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    /// <summary>
    /// Maps a platform branch to a EvvaTra branch by stored ids and names, with no foreign key.
    /// </summary>
    [Table("TblDBJahezBranches")]
    public  class DBJahezBranch
    {
        [Key]
        public int Id { get; set; }
        public string JahezBranchName { get; set; }
        /// <summary>
        /// Column is nvarchar(100). Longer values fail Entity Framework validation on SaveChanges,
        /// while the other strings are nvarchar(max).
        /// </summary>
        [StringLength(100)]
        public string JahezBranchNumber { get; set; }
        public string EvvaTraBranchName { get; set; }
        public int EvvaTraBranchId { get; set; }
        public int EvvaTraProductTypeId { get; set; }

    }
}
