/*
 * Stores a float FieldWidth for a UserName, VchName and FieldName combination; no attribute here
 * makes that combination unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Setup
{
    [Table("TblSetupVchFldWidths")]
    public class SetupVchFldWidth
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string UserName { get; set; }
        public string VchName { get; set; }
        public float FieldWidth { get; set; }
        public string FieldName { get; set; }
    }
}
