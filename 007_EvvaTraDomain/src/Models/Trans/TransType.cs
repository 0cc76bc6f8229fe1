/*
 * Lookup of transaction types. DataContext turns off key generation for it, so TypeId is always
 * set by code.
 */
using EvvaTra.Domain.Models.Config;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Trans
{
    [Table("TblTransTypes")]
    public class TransType
    {
        [Key]
        public int TypeId { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
    }
}
