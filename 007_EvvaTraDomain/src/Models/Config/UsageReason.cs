/*
 * Maps a named usage reason in TblUsageReasons, keyed by an int Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Config
{
    [Table("TblUsageReasons")]
    public class UsageReason
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
