/*
 * Stores a boolean setting under a string Code for one user role; UserRoleId links it to the
 * UserRole that lists it in BoolConfRoles.
 */
using EvvaTra.Domain.Models.Employees;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Config
{
    [Table("TblBoolConfRoles")]
    public class BoolConfRole
    {
        [Key]
        public int Id { get; set; }
        public int UserRoleId { get; set; }
        public string Code { get; set; }
        public bool Value { get; set; }

        public virtual UserRole UserRole { get; set; }
    }
}
