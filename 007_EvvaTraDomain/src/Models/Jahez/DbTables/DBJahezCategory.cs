/*
 * Stores a platform category's Guid and name for each branch. BranchId has no navigation, so no
 * foreign key backs it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Jahez.DbTables
{
    [Table("TblDBJahezCategories")]
    public class DBJahezCategory
    {
        [Key]
        public int Id { get; set; }
        public int BranchId { get; set; }
        public Guid JahezCategoryId { get; set; }
        public string CategoryName { get; set; }
    }
}
