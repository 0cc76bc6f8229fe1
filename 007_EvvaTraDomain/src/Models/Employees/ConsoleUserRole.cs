using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Employees
{
    /// <summary>
    /// A role for the back-office console, with its per-page permissions.
    /// </summary>
    [Table("TblConsoleUserRoles")]
    public class ConsoleUserRole
    {
        /// <summary>
        /// Starts with an empty permission set, so a new role can take permissions before it is
        /// saved.
        /// </summary>
        public ConsoleUserRole()
        {
            ConsolePermissions = new HashSet<ConsolePermission>();
        }
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public virtual ICollection<ConsolePermission> ConsolePermissions { get; set; }
    }
}
