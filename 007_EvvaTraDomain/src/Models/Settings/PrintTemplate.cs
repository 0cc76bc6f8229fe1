using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    /// <summary>
    /// The mapped table is named here, independent of the class name.
    /// </summary>
    [Table("TblPrintTemplates")]
    public class PrintTemplate
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string TemplateText { get; set; }
    }
}
