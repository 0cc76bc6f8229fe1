/*
 * Stores a boolean setting under a string Code in TblBoolConfGlobals, with an int key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Config
{
    [Table("TblBoolConfGlobals")]
    public class BoolConfGlobal
    {
        [Key]
        public int Id { get; set; }
        public string Code { get; set; }
        public bool Value { get; set; }
    }
}
