/*
 * Holds a company's descriptive text fields in TblCompanies and declares no navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblCompanies")]
    public class Company
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string Name { get; set; }
        public string RegistrationName { get; set; }
        public string TRN { get; set; }
        public string Address { get; set; }
        public string ContactNumber { get; set; }
        public string Website { get; set; }
    }
}
