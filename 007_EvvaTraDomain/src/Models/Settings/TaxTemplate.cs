/*
 * Maps a named tax setting to TblTaxTemplates as a tax type plus a decimal rate, which MenuItem
 * refers to by TaxTemplateId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblTaxTemplates")]
    public class TaxTemplate
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }

        public enTaxType TaxType { get; set; }

        public decimal TaxRate { get; set; }
    }
}
