/*
 * Maps a user role in TblUserRoles with a name, a report level and an active flag, plus its
 * employees, role settings and permissions.
 */
using EvvaTra.Domain.Models.Config;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Employees
{
    [Table("TblUserRoles")]
    public class UserRole
    {
        /// <summary>
        /// All three collections start empty, so a new role can take employees, settings or
        /// permissions without a null check.
        /// </summary>
        public UserRole()
        {
            Employees = new HashSet<Employee>();
            BoolConfRoles = new HashSet<BoolConfRole>();
            Permissions = new HashSet<Permission>();
        }

        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public enReportLevel ReportLevel { get; set; }
        public bool IsActive { get; set; }

        public virtual ICollection<Employee> Employees { get; set; }
        public virtual ICollection<BoolConfRole> BoolConfRoles { get; set; }
        public virtual ICollection<Permission> Permissions { get; set; }
    }
}
