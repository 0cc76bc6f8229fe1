/*
 * Stores a string setting under a string Code in TblStringConfGlobals, with an int key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Config
{
    [Table("TblStringConfGlobals")]
    public class StringConfGlobal
    {
        [Key]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
